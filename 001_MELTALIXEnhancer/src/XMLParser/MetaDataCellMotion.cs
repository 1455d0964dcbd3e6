/*
 * Plain holder for cell-motion data: active cells as text plus a grid Size.
 */
using System.Drawing;

namespace MELTALIX.Enhancer.XMLParser
{
    public class MetaDataCellMotion
    {
        public string ActiveCells;
        public Size Layout;
    }
}
