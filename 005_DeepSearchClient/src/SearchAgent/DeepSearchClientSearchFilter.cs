/*
 * Defines the deep search filter: a string-valued filter whose value starts empty. Its
 * configuration type lets the user controls plugin supply the custom edit control for it.
 */
using DeepSearchClient.SearchUserControl;
using System;
using VideoOS.Platform.Search;
using VideoOS.Platform.Search.FilterValues;

namespace DeepSearchClient.SearchAgent
{
    public class DeepSearchClientSearchFilter : SearchFilter
    {
        private static System.Guid _id = new System.Guid("8690d26f-9589-4baf-86f1-f607a6312ef6");

        public DeepSearchClientSearchFilter()
        {
            Id = _id;
            Name = @"Deep Search Filter";
            Description = string.Empty;
        }

        public override FilterValueBase CreateValue()
        {
            // An empty Text is what the edit control's Init treats as no saved criteria, and it
            // resets its view model in that case.
            FilterValueBase value = new StringFilterValue();
            ResetValue(value);
            return value;
        }

        public override void ResetValue(FilterValueBase value)
        {
            // Any other value type is rejected with an ArgumentException naming the parameter, so
            // only values shaped like those from CreateValue can be reset.
            if (!(value is StringFilterValue))
            {
                throw new ArgumentException(@"Does not match expected type: " + typeof(StringFilterValue).Name, nameof(value));
            }

            ((StringFilterValue)value).Text = "";
        }

        public override VideoOS.Platform.Search.FilterConfigurations.FilterConfigurationBase GetFilterConfiguration()
        {
            // DeepSearchClientSearchUserControlsPlugin recognizes this configuration type and
            // returns its shared edit control for it.
            return new DeepSearchClientFilterConfiguration
            {
                DisplayMode = VideoOS.Platform.Search.FilterConfigurations.EditControlDisplayMode.ResultsOnly
            };
        }
    }
}
