/*
 * Windows message codes; DEVICECHANGE, 0x0219, is WM_DEVICECHANGE.
 */
namespace Alvefen.MferViewer.Forms
{
    enum WM
    {
        DEVICECHANGE = 0x0219,
    }
}
