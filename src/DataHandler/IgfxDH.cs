using igfxDHLib;

namespace GfxUI.DataHandler
{
    /// <summary>Holds the one connection to the graphics driver that every page shares.</summary>
    public static class IgfxDH
    {
        private static readonly DataHandlerClass dataHandler = new DataHandlerClass();

        public static DataHandlerClass DataHandler
        {
            get { return dataHandler; }
        }
    }
}
