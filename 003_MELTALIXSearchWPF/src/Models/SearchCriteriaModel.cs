using Newtonsoft.Json;
using System.Collections.Generic;

namespace MELTALIX.Search.WPF.Models
{
    /// <summary>
    /// Search criteria model would be converted to PARAMS field in NVR API (/rest/v1/search)
    /// </summary>
    public class SearchCriteriaModel
    {
        //intrusion, line crossing, loitering, loitering stay time, direction are attributes designed by Scene Search (already deprecated)
        //People means People with attributes,  Vehicle means Vehicle with attributes
        public string Object { get; set; }
        public List<string> SelectDevices { get; set; }
        public bool IsRuleTypeEnabled { get; set; }
        public bool IsRuleTypeSelected { get; set; }
        public string RuleType { get; set; }
        public RuleCanvasModel RulePoints { get; set; }
        public string Direction { get; set; }
        public uint LoiteringStayTime { get; set; }


        //gender, age, upper/lower/hair color, accessories are People with Attribute attributes
        public string PeopleGender { get; set; }
        public string PeopleAge { get; set; }
        public ValueGroupModel PeopleUpperColors { get; set; }
        public ValueGroupModel PeopleLowerColors { get; set; }
        public ValueGroupModel PeopleAccessories { get; set; }


        //vehicle type and color are Vehicle with Attribute attributes
        public string VehicleType { get; set; }
        public ValueGroupModel VehicleColors { get; set; }


        /// <summary>
        /// Indicates the search model from reid function.
        /// </summary>
        public bool IsReidSearch { get; set; }
        public ReidSearchCriteriaModel ReidSearchCriteria { get; set; }

        /// <summary>
        /// Mode value of integrity re-search button.
        /// </summary>
        public string ReSearchMode { get; set; }

        /// <summary>
        /// Text value of integrity re-seach button.
        /// </summary>
        public string ButtonReSearchMode { get; set; }

        public SearchCriteriaModel()
        {
            Object = SearchCriteriaData.Objects[0];
            SelectDevices = new List<string>();
            IsRuleTypeEnabled = true;
            IsRuleTypeSelected = false;
            RuleType = SearchCriteriaData.RuleType.Intrusion;
            Direction = SearchCriteriaData.Direction.Any;
            LoiteringStayTime = 0;
            PeopleGender = SearchCriteriaData.Gender.Any;
            PeopleAge = SearchCriteriaData.Age.Any;
            PeopleUpperColors = new ValueGroupModel();
            PeopleLowerColors = new ValueGroupModel();
            PeopleAccessories = new ValueGroupModel();
            VehicleType = SearchCriteriaData.Vehicle.Any;
            VehicleColors = new ValueGroupModel();
            IsReidSearch = false;
            ReidSearchCriteria = new ReidSearchCriteriaModel();
            ReSearchMode = null;
            ButtonReSearchMode = null;
        }

        public override string ToString()
        {
            return JsonConvert.SerializeObject(this, Formatting.Indented);
        }
    }
}
