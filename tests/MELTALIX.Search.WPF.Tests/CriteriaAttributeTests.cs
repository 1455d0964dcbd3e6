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
            vehicle.SelectedColorsCombination = SearchCriteriaData.Combination.Any;

            var model = new SearchCriteriaModel { Object = SearchCriteriaData.ObjectType.VehicleWithAttribute };
            vehicle.SaveModel(model);
            var sent = JsonConvert.DeserializeObject<SearchCriteriaModel>(model.ToString());

            Assert.Equal("Car", sent.VehicleType);
            Assert.Equal(new List<string> { "Red", "Blue" }, sent.VehicleColors.Values);
            Assert.Equal(ValueGroupModel.OR, sent.VehicleColors.Combination);

            var summary = new SearchCriteriaSummaryViewModel();
            summary.UpdateSummary(sent);
            Assert.Equal(new[] { "Object:Vehicle with attribute", "Type:Car", "Color:Red or Blue" },
                summary.Items.Select(i => i.Title + ":" + i.Value));

            var loaded = new VehicleAttributeViewModel(sent);
            Assert.Equal(new List<string> { "Red", "Blue" }, loaded.VehicleColors.SelectedNames);
            Assert.Equal(SearchCriteriaData.Combination.Any, loaded.SelectedColorsCombination);
        }

        [Fact]
        public void TwoWheelersDropColoursAndShowTheHint()
        {
            var vehicle = new VehicleAttributeViewModel();
            vehicle.VehicleColors.Colors.First(c => c.Name == "Red").IsSelected = true;
            Assert.True(vehicle.ShowVehicleHint);
            vehicle.SelectedColorsCombination = SearchCriteriaData.Combination.Any;

            vehicle.SelectedVehicleType = SearchCriteriaData.Vehicle.Motorcycle;

            Assert.False(vehicle.SupportVehicleColor);
            Assert.Empty(vehicle.VehicleColors.SelectedNames);
            Assert.Equal(SearchCriteriaData.Combination.All, vehicle.SelectedColorsCombination);
            Assert.Equal("Motorcycles and bikes do not support color attributes.", vehicle.VehicleHint);

            vehicle.SelectedVehicleType = SearchCriteriaData.Vehicle.Truck;
            Assert.True(vehicle.SupportVehicleColor);
            Assert.False(vehicle.ShowVehicleHint);
        }

        [Fact]
        public void PeopleAttributesReachTheModelAndLoadBack()
        {
            var people = new PeopleAttributeViewModel
            {
                SelectedGender = SearchCriteriaData.Gender.Female,
                SelectedAccessoriesCombination = SearchCriteriaData.Combination.Any
            };
            people.UpperColors.Colors.First(c => c.Name == "White").IsSelected = true;
            people.Accessories.First(a => a.Name == "Bag").IsSelected = true;
            people.Accessories.First(a => a.Name == "Hat").IsSelected = true;

            var model = new SearchCriteriaModel();
            people.SaveModel(model);

            Assert.Equal("Female", model.PeopleGender);
            Assert.Equal("Any", model.PeopleAge);
            Assert.Equal("White", model.PeopleUpperColors.ToSummaryString());
            Assert.Equal("Any", model.PeopleLowerColors.ToSummaryString());
            Assert.Equal("Bag or Hat", model.PeopleAccessories.ToSummaryString());

            var loaded = new PeopleAttributeViewModel();
            loaded.LoadModel(model);
            Assert.Equal("Female", loaded.SelectedGender);
            Assert.Equal(new List<string> { "White" }, loaded.UpperColors.SelectedNames);
            Assert.Equal(new List<string> { "Bag", "Hat" }, loaded.SelectedAccessories);
            Assert.Equal(SearchCriteriaData.Combination.Any, loaded.SelectedAccessoriesCombination);
        }
    }
}
