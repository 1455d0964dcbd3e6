/*
 * Defines the VCA search filter, which has a fixed id and is edited through a dropdown
 * configuration rather than inline. CreateValue returns a VCASearchAgentFilterValue that
 * ResetValue clears.
 */
using System;
using VCASearchAgent.SearchUserControl;
using VideoOS.Platform.Search;
using VideoOS.Platform.Search.FilterValues;

namespace VCASearchAgent.SearchAgent
{
    public class VCASearchAgentSearchFilter : SearchFilter
    {
        #region Constructor

        public VCASearchAgentSearchFilter()
        {
            Id = _id;
            Name = "Filter Name";
            Description = string.Empty;
            
            UseInlineEdit = false;
        }

        #endregion

        /// <summary>
        /// Static, so every instance starts with this same id unless an object initializer replaces
        /// it.
        /// </summary>
        static Guid _id = new Guid("ce532e93-ab8f-4ea2-bb2a-34a1d077fc72");
        #region Function

        public override FilterValueBase CreateValue()
        {
            var value = new VCASearchAgentFilterValue();
            ResetValue(value);
            return value;
        }

        /// <summary>
        /// Any value that is not a StringFilterValue throws, so CreateValue works only while
        /// VCASearchAgentFilterValue derives from it; a reset leaves the text empty.
        /// </summary>
        public override void ResetValue(FilterValueBase value)
        {
            var stringFilterValue = value as StringFilterValue;
            if (stringFilterValue == null)
            {
                throw new ArgumentException("Does not match expected type: " + typeof(StringFilterValue).Name,
                    "value");
            }

            stringFilterValue.Text = string.Empty;
        }

        public override VideoOS.Platform.Search.FilterConfigurations.FilterConfigurationBase
            GetFilterConfiguration()
        {
            return new VCASearchAgentFilterConfiguration()
            {
                DisplayMode = VideoOS.Platform.Search.FilterConfigurations.EditControlDisplayMode.Dropdown
            };
        }

        #endregion
    }
}
