// Stand-in for Windows.UI.Notifications and Windows.Data.Xml.Dom: the app's tile keeps the last
// notification sent to it, for the host to show.
namespace Windows.Data.Xml.Dom
{
    public sealed class XmlDocument
    {
        private readonly System.Xml.XmlDocument _document = new System.Xml.XmlDocument();

        public void LoadXml(string xml)
        {
            _document.LoadXml(xml);
        }

        public string GetXml()
        {
            return _document.OuterXml;
        }
    }
}

namespace Windows.UI.Notifications
{
    public sealed class TileNotification
    {
        public TileNotification(Windows.Data.Xml.Dom.XmlDocument content)
        {
            Content = content;
        }

        public Windows.Data.Xml.Dom.XmlDocument Content { get; }
    }

    public sealed class TileUpdater
    {
        public void Update(TileNotification notification)
        {
            TileUpdateManager.Shown = notification;
        }
    }

    public static class TileUpdateManager
    {
        /// <summary>
        /// The notification that the app's tile shows; null until one is sent.
        /// </summary>
        internal static TileNotification Shown { get; set; }

        public static TileUpdater CreateTileUpdaterForApplication()
        {
            return new TileUpdater();
        }
    }
}
