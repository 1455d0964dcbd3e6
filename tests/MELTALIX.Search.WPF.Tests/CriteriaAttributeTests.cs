/*
 * Checks the vehicle attribute view model's round trip. Choices made on it are saved into a
 * SearchCriteriaModel, survive the model's JSON text, appear in the criteria summary and load back
 * into a new view model. A second test covers switching to a two-wheeler type, which clears the
 * colours and shows a hint, and then switching back.
 */
using System.Collections.Generic;
using System.Linq;
using MELTALIX.Search.WPF.Models;
using MELTALIX.Search.WPF.ViewModels;
using Newtonsoft.Json;
using Xunit;

namespace MELTALIX.Search.WPF.Tests
{
    public class CriteriaAttributeTests
    {
        [Fact]
        public void VehicleAttributesReachTheModelJsonAndTheSummary()
        {
            var vehicle = new VehicleAttributeViewModel();
            vehicle.SelectedVehicleType = SearchCriteriaData.Vehicle.Car;
            vehicle.VehicleColors.Colors.First(c => c.Name == "Red").IsSelected = true;
            vehicle.VehicleColors.Colors.First(c => c.Name == "Blue").IsSelected = true;
            // Any in the view model is stored as ValueGroupModel.OR in the model and shown as "or"
            // in the summary.
            vehicle.SelectedColorsCombination = SearchCriteriaData.Combination.Any;

            var model = new SearchCriteriaModel { Object = SearchCriteriaData.ObjectType.VehicleWithAttribute };
            vehicle.SaveModel(model);
            // model.ToString() gives the model's JSON, which is deserialized back to check what
            // would be sent.
            var sent = JsonConvert.DeserializeObject<SearchCriteriaModel>(model.ToString());

            Assert.Equal("Car", sent.VehicleType);
            Assert.Equal(new List<string> { "Red", "Blue" }, sent.VehicleColors.Values);
            Assert.Equal(ValueGroupModel.OR, sent.VehicleColors.Combination);

            var summary = new SearchCriteriaSummaryViewModel();
            summary.UpdateSummary(sent);
            // Summary items come in order: object type, vehicle type, then the colours joined by
            // their combination.
            Assert.Equal(new[] { "Object:Vehicle with attribute", "Type:Car", "Color:Red or Blue" },
                summary.Items.Select(i => i.Title + ":" + i.Value));

            // Loading from the model restores the colours in their selected order, along with the
            // Any combination.
            var loaded = new VehicleAttributeViewModel(sent);
            Assert.Equal(new List<string> { "Red", "Blue" }, loaded.VehicleColors.SelectedNames);
            Assert.Equal(SearchCriteriaData.Combination.Any, loaded.SelectedColorsCombination);
        }

        [Fact]
        public void TwoWheelersDropColoursAndShowTheHint()
        {
            var vehicle = new VehicleAttributeViewModel();
            vehicle.VehicleColors.Colors.First(c => c.Name == "Red").IsSelected = true;
            // Selecting a colour while no type is chosen already shows the hint.
            Assert.True(vehicle.ShowVehicleHint);
            vehicle.SelectedColorsCombination = SearchCriteriaData.Combination.Any;

            // Motorcycle turns off colour support, clears the selected colours and resets the
            // combination to All.
            vehicle.SelectedVehicleType = SearchCriteriaData.Vehicle.Motorcycle;

            Assert.False(vehicle.SupportVehicleColor);
            Assert.Empty(vehicle.VehicleColors.SelectedNames);
            Assert.Equal(SearchCriteriaData.Combination.All, vehicle.SelectedColorsCombination);
            Assert.Equal("Motorcycles and bikes do not support color attributes.", vehicle.VehicleHint);

            // Back on Truck, colours are supported again and the hint is hidden.
            vehicle.SelectedVehicleType = SearchCriteriaData.Vehicle.Truck;
            Assert.True(vehicle.SupportVehicleColor);
            Assert.False(vehicle.ShowVehicleHint);
        }
    }
}
