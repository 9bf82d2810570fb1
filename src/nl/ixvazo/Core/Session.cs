/*
 * Holds static state shared across activities for the whole process: fish areas and badges, the
 * open image and its path, and the POI-group filter flags. Filters is built lazily from the group
 * list in DataManager with every flag off; LoadFilters and SaveFilters copy the flags to and from
 * settings keyed by filter_ plus each group's ExternalId. Badges are kept as JSON in a private
 * preferences file. CopyFishbadgesToPreferences moves badges from an XML file into that store and
 * deletes the file once IsFishbadgeCopyNeeded reports it exists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Microsoft.AppCenter.Analytics;
using Android.Content;
using Android.Graphics;
using Android.Locations;
using Android.Util;
using Newtonsoft.Json;
using IxvaZo;
using IxvaZo.BL;
using IxvaZo.Core;

namespace nl.ixvazo.Core
{
	public class Session
	{
		public const string FILTER_PRE = "filter_";
		public const string BADGES = "badges";
		/// <summary>
		/// Static backing fields, so their values outlive any single activity.
		/// </summary>
		static List<FishArea> _fishareas;
		static Dictionary<string, bool> _filters;
        static List<FishBadge> _fishbadges;

        public static bool FilterChanged { get; set; }
		public static Bitmap ImageBitmap { get; set; } // global instance, only one image can be open at a time anyway, not that pretty but... images can be big...
		public static string Path { get; set; }
		
		/// <summary>
		/// Never returns null: a null backing list, including one assigned through the setter,
		/// becomes a new empty list on the next get.
		/// </summary>
		public static List<FishArea> FishAreas
		{
			get
			{
				if(_fishareas == null) 
                    _fishareas = new List<FishArea>();
				return _fishareas;
			}
			set
			{
				_fishareas = value;
			}
		} 
		
		public static Dictionary<string,bool> Filters
		{
			get
			{
				// Built only once. If DataManager throws, the entries added so far are kept and
				// the dictionary is not rebuilt, because _filters is already non-null. The three
				// water keys are added beside the groups, and since LoadFilters and SaveFilters
				// only touch group keys, the water flags always start as false.
				if(_filters == null) 
                {
                    _filters = new Dictionary<string, bool>();
                    try
                    {
                        var items = IxvaZo.DAL.DataManager.PoiGroupFilter.Items;
                        if( items != null && items.Count>0 )
                            foreach (PoiGroup pg in IxvaZo.DAL.DataManager.PoiGroupFilter.Items)
                            {
                                _filters[pg.ExternalId.ToString()] = false;
                            }
                        _filters["water1"] = false;
                        _filters["water3"] = false;
                        _filters["water2"] = false;
                    }
                    catch(Exception ex)
                    {
                        
                    }
                }
                
				return _filters;
			}
		}

        public static List<FishBadge> FishBadges
        {
            get
            {
                if (_fishbadges == null)
                    _fishbadges = new List<FishBadge>();
                return _fishbadges;
            }
            set
            {
                _fishbadges = value;
            }
        }

        /// <summary>
        /// An empty list is stored as [], and Apply writes in the background, unlike the Commit in
        /// SetInstelling. The whole JSON also goes out as an analytics event tagged with saveFrom.
        /// </summary>
        public static void SaveFishbadges(string saveFrom = "")
        { 
            if (FishBadges != null)
            {
                ISharedPreferences pref = Android.App.Application.Context.GetSharedPreferences(Session.BADGES, FileCreationMode.Private);
                string badgesJson = Session.SetData(Session.FishBadges);
                Console.WriteLine("Saved : " + badgesJson);
                pref.Edit().PutString("fishbadges", badgesJson).Apply();
                Analytics.TrackEvent(AppUtils.GetDeviceInfo() + " | FishBadges_Saved [ " + saveFrom + " ] : " + badgesJson);
            }
        }

        /// <summary>
        /// Missing or empty JSON leaves the current list untouched; otherwise it replaces the
        /// backing field. A stored JSON null makes the field null, which the getter turns into an
        /// empty list.
        /// </summary>
        public static void LoadFishbadges()
        {
            ISharedPreferences pref = Android.App.Application.Context.GetSharedPreferences(Session.BADGES, FileCreationMode.Private);
            string badgesJson = pref.GetString("fishbadges", "");
            if( !string.IsNullOrEmpty(badgesJson) )
            {
                Console.WriteLine("Load : " + badgesJson);
                _fishbadges = GetData<List<FishBadge>>(badgesJson);
                Analytics.TrackEvent(AppUtils.GetDeviceInfo() + " | FishBadges_Load : " + badgesJson);
            }
        }

        /// <summary>
        /// Only checks whether fishbadges.xml exists in the personal folder.
        /// </summary>
        public static bool IsFishbadgeCopyNeeded()
        {
            string path = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), "fishbadges.xml");
            if (File.Exists(path))
                return true;
            return false;
        }

        public static void CopyFishbadgesToPreferences()
        {
            Console.WriteLine("CopyFishbadgesToPreferences Init");
            try
            {
                // Badges are read from the XML file, saved as JSON through SaveFishbadges, and
                // only then is the file deleted. If any step throws, the file stays in place and
                // the error is sent as an analytics event.
                string path = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), "fishbadges.xml");
                System.Xml.Serialization.XmlSerializer mySerializer = new System.Xml.Serialization.XmlSerializer(typeof(List<FishBadge>));
                if (File.Exists(path))
                {
                    try
                    {
                        Console.WriteLine("CopyFishbadgesToPreferences Load : " + path);
                        using FileStream myFileStream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read);
                        FishBadges = (List<FishBadge>)mySerializer.Deserialize(myFileStream);
                        string data = Session.SetData(FishBadges);
                        Analytics.TrackEvent(AppUtils.GetDeviceInfo() + " | FishBadges_CopyToPreferences : File path : " + path + " : " + data);
                        SaveFishbadges("Splash");
                        // The stream must be closed before File.Delete; on an exception earlier,
                        // the using closes it.
                        myFileStream.Close();
                        System.IO.File.Delete(path);
                    }
                    catch (Exception ex)
                    {
                        Analytics.TrackEvent(AppUtils.GetDeviceInfo() + " | Exeption_FishBadges_CopyToPreferences : " + ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                Analytics.TrackEvent(AppUtils.GetDeviceInfo() + " | Exeption_CopyToPreferences : " + ex.Message);
            }
        }

		/// <summary>
		/// Get data.
		/// </summary>
		/// <returns>data</returns>
		/// <param name="data">Data.</param>
		public static T GetData<T>(string data)
		{
			// Throws on malformed JSON; LoadFishbadges does not catch it.
			T _data = JsonConvert.DeserializeObject<T>(data);
			return _data;
		}

		/// <summary>
		/// Serialize the specified data.
		/// </summary>
		/// <param name="data">Data.</param>
		public static string SetData<T>(T data)
		{
			return JsonConvert.SerializeObject(data);
		}
		
		public static void LoadFilters(Android.App.Activity a)
		{
			// Reading Filters first builds it, so every group has a key unless building failed.
			// Stored values are the True or False text written by SaveFilters; Convert.ToBoolean
			// accepts either case and throws FormatException for anything else.
			if(IxvaZo.DAL.DataManager.PoiGroupFilter.Items != null)
	        foreach(PoiGroup pg in IxvaZo.DAL.DataManager.PoiGroupFilter.Items)
	        {
	        	// Keys are the groups' ExternalIds, as Filters creates them.
	        	if(Filters.ContainsKey(pg.ExternalId.ToString()))
	        		Filters[pg.ExternalId.ToString()] = Convert.ToBoolean(AppUtils.GetInstelling(a, FILTER_PRE + pg.ExternalId, "false"));
	        }
		}
		
		public static void LogFilters()
		{
			AppUtils.Log("## IxvaZo.DAL.DataManager.PoiGroupFilter.Items");
			if (IxvaZo.DAL.DataManager.PoiGroupFilter.Items == null)
				return;
			foreach (PoiGroup pg in IxvaZo.DAL.DataManager.PoiGroupFilter.Items)
			{
				AppUtils.Log(pg.Id + "-" + pg.Name);
			}
			AppUtils.Log("## Session.Filters");
			foreach (KeyValuePair<string, bool> item in Filters)
			{
				AppUtils.Log(item.Key + "-" + item.Value);
			}
		}
		
		public static void SaveFilters(Android.App.Activity a)
		{
			if (IxvaZo.DAL.DataManager.PoiGroupFilter.Items == null)
				return;
			// Each group is written on its own with a synchronous commit, so a failure on one
			// group is logged and the rest are still saved.
			foreach (PoiGroup pg in IxvaZo.DAL.DataManager.PoiGroupFilter.Items)
			{
				try
				{
					if (Filters.ContainsKey(pg.ExternalId.ToString()))
						AppUtils.SetInstelling(a, FILTER_PRE + pg.ExternalId, Filters[pg.ExternalId.ToString()].ToString());
				} catch(Exception ex) {
					AppUtils.Log(pg.Id + "KON NIET WORDEN OPGESLAGEN");
				}
			}
		}
	
		public static string[] GetFilters()
		{
			// Joins the keys set to true with # and splits them again, in dictionary order.
			// Example: 12 true, water1 false and 7 true give 12#7#, trimmed to 12#7, then [12, 7].
			// With none true, the empty string gives an empty array instead of one empty entry.
			var result = Filters.Where(item => item.Value == true).Aggregate("", (current, item) => current + (item.Key + "#"));
			result = result.TrimEnd('#');
			if(result != "")
				return result.Split('#');
			else
				return new string[] {};
		}
	
	}
}
