/*
 * Defines the contract for running one search query: a subclass implements StartQuery and
 * CancelQuery and reports back through the three callback properties. Those callbacks deliver each
 * result with a Guid, report a change of current query Guid, and signal the end of a query.
 * PluginGuid, IsAscending and CameraFeatures are plain settings that the subclass reads.
 */
using System;
using System.Collections.Generic;
using MELTALIX.Search.WPF.Models;

namespace MELTALIX.Search.ClientQuery
{
    public abstract class QueryManagerBase
    {

        public abstract void StartQuery(
            string filterData, 
            DateTime startDateTime, 
            DateTime endDateTime, 
            int maximumResult
            );

        /// <summary>
        /// Cancel quert if searching
        /// </summary>
        public abstract void CancelQuery();

        private Guid _pluginGuid;
        public Guid PluginGuid { get => _pluginGuid; set => _pluginGuid = value; }

        private bool _isAscending = false;
        public bool IsAscending { get => _isAscending; set => _isAscending = value; }

        private Dictionary<string, string> _cameraFeatures = new Dictionary<string, string>();
        public Dictionary<string, string> CameraFeatures
        {
            get{ return _cameraFeatures; }set { _cameraFeatures = value; }
        }

        public System.Action<Guid, SearchResultModel> AddQueryResultAction { get; set; }
        public System.Action<Guid> OnCurrentQueryGuidChanged { get; set; }
        public System.Action QueryEndedAction { get; set; }
        public QueryManagerBase()
        {
            // Init is virtual, so a subclass override runs here, before the subclass constructor
            // body has executed; only the subclass field initializers have run by then.
            Init();
        }

        public virtual void Init()
        {
        }

        public virtual void Close()
        {
        }
    }
}
