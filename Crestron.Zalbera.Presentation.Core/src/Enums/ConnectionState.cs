namespace Crestron.Zalbera.Presentation.Core.Enums {
    /// <summary>
    /// Groups the enums that drive the discovery and list screens; the class itself holds no state.
    /// </summary>
    public class ConnectionState {

        public enum CSDiscoveryStates {
            Discovering,        //with velocity pushing the buttons, the screen may flicker between Discovering and NoneDiscovered
            Discovered,     //at least one discovered
            NoneDiscovered,    //none currently discovered

            InProgress = Discovering,
            NotDiscovered = NoneDiscovered,
        }

        /// <summary>
        /// Selects which list of CasterServices is shown: discovered, recent or favorites.
        /// </summary>
        public enum CSRBStates {
            Discovery,  //list of currently discovered CasterServices
            Recent,     //list of recently connected CasterServices
            Favorites,  //list of favorite CasterServices

            Discovered = Discovery,
            Default = Discovery,
        }

        public enum CSRecentFavStates {     //used to distinguish states of lists of recently accessed or of favorite CasterServices
            NoEntriesFound,
            EntriesFound,

            UnPopulated = NoEntriesFound,
            Populated = EntriesFound,
        }
    }
}
