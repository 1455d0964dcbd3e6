/*
 * Hosts the VCA filter editor, setting a global overlay flag on Init and clearing it on
 * construction and on Close. Each instance records its guid in a static set under a lock, and
 * Close and the finalizer remove it, so IsExist tells whether that instance has not yet been
 * closed or collected.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using VideoOS.Platform.Search.FilterValues;

namespace VCASearchAgent.SearchUserControl.WinForms
{
    /// <summary>
    /// Interaction logic for VCASearchAgentSearchFilterEditHostControl.xaml
    /// </summary>
    public partial class VCASearchAgentSearchFilterEditHostControl : VideoOS.Platform.Search.SearchFilterEditControl
    {
        public Guid guid = Guid.NewGuid();

        public VCASearchAgentSearchFilterEditHostControl()
        {
            lock (_guids) _guids.Add(guid);
            InitializeComponent();
            // A new editor leaves the flag cleared until Init runs.
            MELTALIX.Enhancer.Config.OverlayConfig.SmartSearchFilterSelected = false;
        }

        public static bool IsExist(Guid guid)
        {
            lock (_guids) return _guids.Contains(guid);
        }

        ~VCASearchAgentSearchFilterEditHostControl()
        {
            lock (_guids) _guids.Remove(guid);
        }

        public override void Init()
        {
            MELTALIX.Enhancer.Config.OverlayConfig.SmartSearchFilterSelected = true;
            base.Init();
            // The as cast gives null when FilterValue is of another type.
            _legacyControl.FilterValue = FilterValue as VCASearchAgentFilterValue;
        }

        public override void Close()
        {
            MELTALIX.Enhancer.Config.OverlayConfig.SmartSearchFilterSelected = false;
            lock (_guids) _guids.Remove(guid);
            base.Close();
        }

        static HashSet<Guid> _guids = new HashSet<Guid>();
    }
}
