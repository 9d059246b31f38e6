namespace Alvefen.MferViewer.Forms
{
    /// <summary>
    /// WM_DEVICECHANGE message notifications
    /// </summary>
    enum DBT
    {
        /// <summary>
        /// A device or piece of media has been inserted and is now available.
        /// </summary>
        DBT_DEVICEARRIVAL = 0x8000,
        /// <summary>
        /// Permission is requested to remove a device or piece of media. Any application can deny this request and cancel the removal.
        /// </summary>
        DBT_DEVICEQUERYREMOVE = 0x8001,
        /// <summary>
        /// The request to remove a device or piece of media has been cancelled.
        /// </summary>
        DBT_DEVICEQUERYREMOVEFAILED = 0x8002,
        /// <summary>
        /// A device or piece of media is about to be removed.
        /// </summary>
        DBT_DEVICEREMOVEPENDING = 0x8003,
        /// <summary>
        /// A device or piece of media has been removed.
        /// </summary>
        DBT_DEVICEREMOVECOMPLETE = 0x8004,
    }
}
