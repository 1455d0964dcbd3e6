// Stand-in for the video-management host's SDK: the search framework (agents, definitions, filters, results, user controls).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using VideoOS.Platform.Search.Errors;
using VideoOS.Platform.Search.FilterConfigurations;
using VideoOS.Platform.Search.FilterValues;
using VideoOS.Platform.Search.Results;

namespace VideoOS.Platform.Search
{
    public abstract class SearchAgentPlugin
    {
        public abstract Guid Id { get; protected set; }
        public abstract string Name { get; protected set; }
        public abstract SearchFilterCategory SearchFilterCategory { get; protected set; }
        public abstract SearchDefinition CreateSearchDefinition(SearchScope searchScope);
        public abstract void Init();
        public abstract void Close();
    }

    public abstract class SearchFilterCategory
    {
        /// <summary>
        /// The name and icon are dropped here, although the SDK keeps them for the category it
        /// shows. Only the filters are kept.
        /// </summary>
        protected SearchFilterCategory(string name, System.Drawing.Icon icon, IEnumerable<SearchFilter> searchFilters)
        {
            SearchFilters = searchFilters.ToList();
        }

        /// <summary>The filters the host offers the user in this category.</summary>
        public IEnumerable<SearchFilter> SearchFilters { get; }
    }

    public abstract class SearchFilter
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public bool UseInlineEdit { get; set; } = true;
        public abstract FilterValueBase CreateValue();
        public abstract void ResetValue(FilterValueBase value);
        public abstract FilterConfigurationBase GetFilterConfiguration();
    }

    /// <summary>The filter values the user gave a search, per filter.</summary>
    public class SearchCriteria
    {
        private readonly List<KeyValuePair<SearchFilter, FilterValueBase>> _values = new List<KeyValuePair<SearchFilter, FilterValueBase>>();

        public void Add(SearchFilter filter, FilterValueBase value) => _values.Add(new KeyValuePair<SearchFilter, FilterValueBase>(filter, value));

        public IEnumerable<FilterValueBase> GetFilterValues(SearchFilter filter) => _values.Where(v => v.Key == filter).Select(v => v.Value).ToList();
    }

    public class SearchScope
    {
        private IEnumerable<Item> _items;

        public SearchScope(IEnumerable<Item> items) { _items = items; }

        public IEnumerable<Item> Items
        {
            get => _items;
            set { _items = value; Changed?.Invoke(this, EventArgs.Empty); }
        }

        public event EventHandler Changed;
    }

    public enum SearchSortOrder { Ascending, Relevance, BestMatchFirst }

    public class SearchInput
    {
        public Guid SessionId { get; set; }
        public DateTime From { get; set; }
        public DateTime To { get; set; }
        public IEnumerable<Item> Items { get; set; }
        public SearchSortOrder SortOrder { get; set; }
    }

    public abstract class SearchDefinition
    {
        /// <summary>
        /// The scope is ignored here, although the SDK keeps it on the definition.
        /// </summary>
        protected SearchDefinition(SearchScope searchScope) { }

        public SearchCriteria SearchCriteria { get; } = new SearchCriteria();

        /// <summary>Raised for each batch of results the plug-in fires (the host shows them).</summary>
        public event Action<Guid, IEnumerable<SearchResultData>> SearchResultsReady;
        public event Action<Guid, SearchError> ErrorOccurred;

        public virtual void Init() { }
        public virtual void Close() { }

        /// <summary>The host starts a search here; it returns when the plug-in's Search returns.</summary>
        public void RunSearch(SearchInput searchInput, CancellationToken cancellationToken) => Search(searchInput, cancellationToken);

        protected abstract void Search(Guid sessionId, DateTime from, DateTime to, IEnumerable<Item> items, CancellationToken cancellationToken);

        protected virtual void Search(SearchInput searchInput, CancellationToken cancellationToken) =>
            Search(searchInput.SessionId, searchInput.From, searchInput.To, searchInput.Items, cancellationToken);

        protected void FireSearchResultsReadyEvent(Guid sessionId, IEnumerable<SearchResultData> results) => SearchResultsReady?.Invoke(sessionId, results);

        protected void FireErrorOccurredEvent(Guid sessionId, SearchError error) => ErrorOccurred?.Invoke(sessionId, error);
    }

    public class SearchResultData
    {
        /// <summary>
        /// The id argument is ignored here, although the SDK keeps it as the result's identity.
        /// </summary>
        public SearchResultData(Guid id) { }
        public string Title { get; set; }
        public DateTime BeginTime { get; set; }
        public DateTime EndTime { get; set; }
        public DateTime TriggerTime { get; set; }
        public Item Item { get; set; }
        public Guid SearchResultUserControlType { get; set; }

        protected virtual Task<ICollection<ResultProperty>> GetPropertiesAsync(CancellationToken token) =>
            Task.FromResult<ICollection<ResultProperty>>(new List<ResultProperty>());

        protected virtual Task<ICollection<BoundingShape>> GetBoundingShapesAsync(DateTime time, CancellationToken cancellationToken) =>
            Task.FromResult<ICollection<BoundingShape>>(new List<BoundingShape>());
    }

    public abstract class SearchUserControlsPlugin
    {
        public abstract Guid Id { get; protected set; }
        public abstract string Name { get; protected set; }
        public abstract IEnumerable<Guid> SearchResultUserControlTypes { get; protected set; }
        public abstract IEnumerable<Type> SearchFilterConfigurationTypes { get; protected set; }
        public virtual SearchResultUserControl CreateSearchResultUserControl(Guid searchResultUserControlType) => null;
        public virtual SearchFilterEditControl CreateSearchFilterEditControl(FilterConfigurationBase filterConfiguration) => null;
    }

    public class SearchResultUserControl : System.Windows.Controls.UserControl
    {
        public virtual void Init(SearchResultData searchResultData) { }
        public virtual void Close() { }
    }

    public class SearchFilterEditControl : System.Windows.Controls.UserControl
    {
        public FilterValueBase FilterValue { get; set; }
        public SearchScope SearchScope { get; set; }
        public virtual void Init() { }
        public virtual void Close() { }
    }

    public abstract class SearchToolbarPlugin
    {
        public abstract Guid Id { get; protected set; }
        public abstract string Name { get; protected set; }
        public abstract void Init();
        public abstract void Close();
        public abstract SearchToolbarPluginInstance GenerateSearchToolbarPluginInstance();
    }

    public enum ActivateResult { Default }

    public abstract class SearchToolbarPluginInstance
    {
        public string Title { get; set; }
        public string Tooltip { get; set; }
        public abstract void Init();
        public abstract void Close();
        public abstract ActivateResult Activate(IEnumerable<SearchResultData> searchResults);
    }
}

namespace VideoOS.Platform.Search.FilterCategories
{
    public class OtherSearchFilterCategory : SearchFilterCategory
    {
        public OtherSearchFilterCategory(string name, System.Drawing.Icon icon, IEnumerable<SearchFilter> searchFilters) : base(name, icon, searchFilters) { }
    }
}

namespace VideoOS.Platform.Search.FilterValues
{
    public abstract class FilterValueBase
    {
        public event EventHandler Changed;
        protected void OnChanged() => Changed?.Invoke(this, EventArgs.Empty);
    }

    public class StringFilterValue : FilterValueBase
    {
        private string _text = "";
        public string Text { get => _text; set { _text = value; OnChanged(); } }
    }

    public class BoolFilterValue : FilterValueBase
    {
        private bool _value;
        public bool Value { get => _value; set { _value = value; OnChanged(); } }
    }
}

namespace VideoOS.Platform.Search.FilterConfigurations
{
    public enum EditControlDisplayMode { Dropdown, ResultsOnly }

    public abstract class FilterConfigurationBase
    {
        public EditControlDisplayMode DisplayMode { get; set; }
    }
}

namespace VideoOS.Platform.Search.Errors
{
    public class SearchError
    {
        public SearchError(string message) { Message = message; }
        public string Message { get; }
    }
}

namespace VideoOS.Platform.Search.Results
{
    public class ResultProperty
    {
        /// <summary>
        /// Both arguments are dropped here, so no name or value reaches the host. The SDK keeps
        /// them so they can be displayed with the result.
        /// </summary>
        public ResultProperty(string name, string value) { }
    }

    public abstract class BoundingShape { }

    public class PolygonBoundingShape : BoundingShape
    {
        public PolygonBoundingShape(IEnumerable<System.Windows.Point> points) { }
        public System.Windows.Media.Color LineColor { get; set; }
    }
}
