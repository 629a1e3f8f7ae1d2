/*
 * Lets the difference engine compare a control's direct children by position: Count and GetByIndex
 * read its VsControls list.
 */
using System;
using Sylavel.ViewStateAnalyzer.WebProfiler;

namespace Sylavel.ViewStateAnalyzer.VSAToolBand {
    /// <summary>
    /// Classe che imposta l'elenco usato dal DiffEngine per la ricerca 
    /// delle differenze
    /// </summary>
    public class ViewStateControlDiff : Sylavel.ViewStateAnalyzer.VSAToolBand.DiffEngine.IDiffList {
        private ViewStateControl vsControl;
        
        public ViewStateControlDiff(ViewStateControl vsControl) {
            this.vsControl = vsControl;
        }

        #region IDiffList Members

        int VSAToolBand.DiffEngine.IDiffList.Count() {
            return vsControl.VsControls.Count;
        }

        /// <summary>
        /// The engine receives each child control as an IComparable; because these members are
        /// explicit, they are reachable only through IDiffList.
        /// </summary>
        IComparable VSAToolBand.DiffEngine.IDiffList.GetByIndex(int index) {
            return vsControl.VsControls[index];
        }

        #endregion
    }
}
