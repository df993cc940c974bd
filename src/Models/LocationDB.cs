/*
 * Keeps the list of server locations in a static field, publishes the same list to
 * Global.Locations, and finds flag images by their URL.
 */
using FontAwesome.WPF;
using MySql.Data.MySqlClient;
using Renmenia.ViewModels;
using System.Collections.Generic;
using System.Windows.Media.Imaging;

namespace Renmenia.Models
{
    public class LocationDB: DBConnection
    {
        /// <summary>
        /// Static, so every LocationDB instance shares this field and each constructor replaces it.
        /// </summary>
        static List<LocationData> Locations = new List<LocationData>();

        public LocationDB(List<LocationData> LocationLists)
        {
            // Refresh the Locations List
            Locations.Clear();
            Locations = LocationLists;
            // Global.Locations refers to the same list object, not a copy.
            Global.Locations = Locations;

            if (Global.IsServerRefresh)
            {
                // A new list view model is built only when Global.IsServerRefresh is set.
                Global.FilteredListviewModel = new FilteredListViewModel();
            }
        }

        public IReadOnlyList<LocationData> LocationsList => Locations;

        /// <summary>
        /// Linear search on an exact FlagURL match; returns a clone of the first match's image, or
        /// null when nothing matches.
        /// </summary>
        public BitmapImage GetFlag(string v)
        {
            foreach(LocationData data in Locations)
            {
                if (data.FlagURL == v)
                    return data.ImageData.Clone();
            }
            return null;
        }
    }
}
