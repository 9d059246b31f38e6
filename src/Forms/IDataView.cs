/*
 * Lets a caller hand a view the Inf whose data it presents.
 */
using Alvefen.MferViewer.Data;

namespace Alvefen.MferViewer.Forms
{
    interface IDataView
    {
        void SetData(Inf inf);
    }
}
