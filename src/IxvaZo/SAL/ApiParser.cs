/*
 * Keeps local data in step with a remote API and wraps a few direct API calls. Each Update method
 * first pulls the ids deleted since a date and removes them locally, then pulls the items modified
 * since that date and saves them, page by page, stopping at the first step that reports failure.
 * Every call goes through the one RestClient set up in Init, except picture upload and download,
 * which build their own clients with image media types. Login must succeed before AddFishingSpot
 * or FishingSpotUploadPicture, since both read the token it stores in _token.
 */
using System;
using System.Collections.Generic;
using System.Net;
using IxvaZo.BL;
using IxvaZo.BL.Contracts;
using IxvaZo.DAL;
using IxvaZo.DL;
using IxvaZo.RestClient;

namespace IxvaZo.SAL
{
    public class ApiParser
    {
        private RestClient.RestClient _restClient;
        /// <summary>
        /// The API address: the environment variable IXVAZO_API_URL, else the public address.
        /// </summary>
        private readonly string _baseUrl = Environment.GetEnvironmentVariable("IXVAZO_API_URL") ?? "https://api.anglerhub.example";
        private string BaseUrlSecure => _baseUrl + "/";
        /// <summary>
        /// Page size for the paged sync calls; it starts at MAXPAGESIZE and can be changed through
        /// PageSize.
        /// </summary>
        private int _defaultpagesize = MAXPAGESIZE;
        private const int MAXPAGESIZE = 200;

        /// <summary>
        /// Sent as the zoom query value on every single-item request in GetAPIItem.
        /// </summary>
        public const int ZOOMLEVEL = 8;

        public int PageSize { get { return _defaultpagesize; } set { _defaultpagesize = value; } }
        /// <summary>
        /// Fixed early date that the overloads without a date use as their "since" point, so they
        /// request everything.
        /// </summary>
        private DateTime minDate = new DateTime(2000, 1, 1);

        /// <summary>
        /// Set by Login and null until then; it keeps the value from an earlier login if a later
        /// GetToken call throws.
        /// </summary>
        private Token _token;

        /// <summary>
        /// Starts with an empty handler, so raising the event with no subscribers does not throw.
        /// </summary>
        public event EventHandler UpdateProgress = delegate { };

		public ApiParser()
        {
            Init();
        }
        /// <summary>
        /// Replaces the base URL; the readonly field can only be set here, before Init runs.
        /// </summary>
        public ApiParser(string baseurl)
        {
            _baseUrl = baseurl;
            Init();
        }

        private void Init()
        {
            // Accept and Content-Type both use the same vendor JSON media type, and both bodies
            // and replies are handled as JSON.
            _restClient = new RestClient.RestClient(
				"application/vnd.svn+json;version=0",
                "application/vnd.svn+json;version=0",
                DataFormat.Json, DataFormat.Json
                );
        }

        /// <summary>
        /// Order matters: groups sync before points, deletions before modifications, and CleanPoi
        /// runs only when all three steps succeed.
        /// </summary>
        public bool UpdatePois(DateTime lastupdate)
        {
            bool ret = UpdatePoiGroups(lastupdate);
            if (!ret)
            {
                return false;
            }
            ret = DeleteAPIData<Poi>("poi", lastupdate);
            if (!ret)
            {
                return false;
            }
            ret = GetAPIData<Poi>("poi", lastupdate);
            if (!ret)
            {
                return false;
            }
            CleanPoi();
            return true;
        }

		/// <summary>
		/// Runs a full sync from minDate; CleanPoi runs again here after the inner call has already
		/// run it.
		/// </summary>
		public bool UpdatePois()
        {
            bool ret = UpdatePois(minDate);
            if (!ret)
            {
                return ret;
            }
            CleanPoi();
            return true;
        }

        public bool UpdatePoiGroups(DateTime lastupdate)
        {
            bool ret = DeleteAPIData<PoiGroup>("poigroup", lastupdate);
            if (!ret)
            {
                return false;
            }
            ret = GetAPIData<PoiGroup>("poigroup", lastupdate);
            if (!ret)
            {
                return false;
            }
            return true;
        }

        public bool UpdatePoiGroups()
        {
            return UpdatePoiGroups(minDate);
        }

        /// <summary>
        /// Fish areas pass through ProcessFishAreas instead of a plain save; when coordinates is
        /// set, UpdateEmptyFishAreas then fetches full data for areas that still lack it.
        /// </summary>
        public bool UpdateFishAreas(DateTime lastupdate, bool coordinates)
        {
            bool ret = DeleteAPIData<FishArea>("fisharea", lastupdate);
            if (!ret)
            {
                return ret;
            }

            ret = GetAPIData<FishArea>("fisharea", lastupdate, _defaultpagesize, ProcessFishAreas);
            if (!ret)
            {
                return false;
            }

            if (coordinates)
            {
                ret = UpdateEmptyFishAreas();
                if (!ret)
                {
                    return false;
                }
            }
            return true;
        }

        public bool UpdateFishAreas(bool coordinates)
        {
            return UpdateFishAreas(minDate, coordinates);
        }

        /// <summary>
        /// Visits the areas returned by GetEmptyFishAreas. Those with a positive ShapeSize are
        /// fetched one by one and saved, with UpdateProgress reporting each ShapeSize; areas the
        /// API reports as not found, and areas with a ShapeSize of zero or less, are deleted
        /// locally.
        /// </summary>
        public bool UpdateEmptyFishAreas()
        {
            var emptyAreas = IxvaZoDatabase.GetEmptyFishAreas();
            foreach (var current in emptyAreas)
            {
                if (current.ShapeSize > 0)
                {
                    FishArea newFishAreas;
                    try
                    {
                        // GetAPIItem returns null only for a 404; any other failure ends the whole
                        // pass with false and leaves the later areas untouched.
                        newFishAreas = GetAPIItem<FishArea>("fisharea", current.Id);
                    } catch (Exception)
                    {
                        return false;
                    }
                    if (newFishAreas != null)
					{
                        Database.SaveItem(newFishAreas);
                        UpdateProgress(null, new UpdateProgressEventArgs(newFishAreas.ShapeSize));
                    }
                    else
                    {
                        Database.DeleteItem<FishArea>(current.Id);
                    }
                } else
                {
                    Database.DeleteItem<FishArea>(current.Id);
                }
            }
            return true;
        }

        public List<Resource> GetFishAreasResources(string id)
        {
            var picturesResponse = GetAPIItemResources<Resource>("fisharea", "resources", id);
            return picturesResponse;
        }

        /// <summary>
        /// Saves every area. The one difference comes when both the incoming and the stored area
        /// have a ModifiedShape and their ToString texts match: the stored AreaStringZip is then
        /// copied onto the incoming area before saving, so an unchanged shape carries the stored
        /// value forward.
        /// </summary>
        private void ProcessFishAreas(List<FishArea> data)
        {
            foreach (var fishArea in data)
            {
                if (fishArea.ModifiedShape != null)
                {
                    var existingarea = IxvaZoDatabase.GetFishAreaWithKey(fishArea.Id);
                    if (existingarea != null)
                    {
                        if (existingarea.ModifiedShape != null)
                        {
                            if (existingarea.ModifiedShape.ToString() == fishArea.ModifiedShape.ToString())
                            {
                                fishArea.AreaStringZip = existingarea.AreaStringZip; // skip processing of shape
                                Database.SaveItem(fishArea);
                            } else
                            {
                                Database.SaveItem(fishArea);
                            }
                        } else
                        {
                            Database.SaveItem(fishArea);
                        }


                    } else
                    {
                        Database.SaveItem(fishArea);
                    }
                }
                else
                {
                    Database.SaveItem(fishArea);
                }
            }
        }

        public bool UpdateFishingSpots(DateTime lastupdate)
        {
            bool ret = DeleteAPIData<FishingSpot>("fishingspot", lastupdate);
            if (!ret)
            {
                return ret;
            }
            ret = GetAPIData<FishingSpot>("fishingspot", lastupdate);
            if (!ret)
            {
                return false;
            }
            return true;
        }

        public bool UpdateFishingSpots()
        {
            return UpdateFishingSpots(minDate);
        }

        public List<Picture> GetFishingSpotPictures(string id)
        {
            var picturesResponse = GetAPIItemResources<Picture>("fishingspot", "pictures", id);
            return picturesResponse;
        }

        /// <summary>
        /// Posts the item with the token header, then fetches it again by the returned Id and saves
        /// that fetched copy. Any failure, including a missing token, yields null.
        /// </summary>
        public FishingSpot AddFishingSpot(FishingSpot item)
        {
            try
            {
                RestResponse<FishingSpot> ret = _restClient.Execute<FishingSpot>(_baseUrl, HttpMethod.Post, "fishingspot", item, CreateValidationHeader(_token.TokenKey));
                var fs = GetAPIItem<FishingSpot>("fishingspot", ret.Data.Id);
                if (fs != null)
                {
                    Database.SaveItem(fs);
                    return fs;
                }
            } catch (Exception)
            {
            }
            return null;
        }

        /// <summary>
        /// Needs a prior Login and non-empty text. The Base64 text is posted as a string body
        /// through WebClient, sent as UTF-8 under an image/jpeg Content-Type, and the JSON reply is
        /// parsed into a Picture. Unlike most calls here, failures are not caught.
        /// </summary>
        public Picture FishingSpotUploadPicture(FishingSpot fishingSpot, string base64Encoding)
        {
            if (_token != null)
            {
                if (!string.IsNullOrEmpty(base64Encoding))
                {
                    var restClient = new RestClient.RestClient("application/vnd.svn+json;version=0", "image/jpeg", DataFormat.None, DataFormat.Json);
                    restClient.ContentType = "image/jpeg";
                    restClient.RequestFormat = DataFormat.None;
                    string resource = string.Format("{0}/{1}/pictures", "fishingspot", fishingSpot.Id);
                    var ret = restClient.Execute<Picture>(_baseUrl, HttpMethod.Post,
                    resource, base64Encoding, CreateValidationHeader(_token.TokenKey));
                    return ret.Data;
                }

            }
            return null;
        }

        /// <summary>
        /// Lists the resources of a poi and keeps only those of picture type, turning each into a
        /// Picture whose MimeType is "resource"; a failed fetch gives an empty list.
        /// </summary>
        public List<Picture> GetProvisionPictures(string id)
        {
            var areasResponse = GetAPIItemResources<Resource>("poi", "resources", id);
            List<Picture> pictures = new List<Picture>();
            if (areasResponse != null && areasResponse.Count > 0)
            {
                foreach (var current in areasResponse)
                {
                    if (current.ResouceType == ResourceType.Picture)
                    {
                        pictures.Add(new Picture() { Id = current.Id.ToString(), MimeType = "resource" });
                    }
                }
            }
            return pictures;
        }



        /// <summary>
        /// Fetches page 1 of the items modified since lastupdate and passes each page's list to
        /// procesdata if one is given, otherwise to Database.SaveItems, then requests the remaining
        /// pages. Any exception returns false, and pages handled before it stay handled.
        /// </summary>
        private bool GetAPIData<T>(string resource, DateTime lastupdate, int pagesize, Action<List<T>> procesdata = null) where T : IBusinessEntity, new()

        {
            try
            {
                // The since point is moved back two hours, so items changed shortly before
                // lastupdate are requested again; Ticks goes into the query as a count of
                // 100-nanosecond intervals.
                lastupdate = lastupdate.AddMinutes(-120);
                var ret = _restClient.Execute<ListResponse<T>>(_baseUrl, HttpMethod.Get,
                    resource + "/modifiedsince?ticks=" + lastupdate.Ticks + "&pagesize=" + pagesize + "&page=1");
                if (procesdata != null) { procesdata(ret.Data.List); } else
                {
                    Database.SaveItems(ret.Data.List);
                }

                // Page count from the server's Total and PageSize, rounded up. Example: Total 450
                // and PageSize 200 give 2 with a remainder of 50, so 3 pages; page 1 is already
                // done, so the loop asks for pages 2 and 3.
                int pages = ret.Data.Total / ret.Data.PageSize;
                if (ret.Data.Total % ret.Data.PageSize > 0)
                {
                    pages++;
                }
                for (int i = 2; i <= pages; i++)
                {
                    ret = _restClient.Execute<ListResponse<T>>(_baseUrl, HttpMethod.Get,
                        resource + "/modifiedsince?ticks=" + lastupdate.Ticks + "&pagesize=" + pagesize + "&page="+ i);
                    if (procesdata != null) { procesdata(ret.Data.List); } else {
                        Database.SaveItems(ret.Data.List);
                    }
                }

                return true;
            } catch (Exception)
            {
                return false;
            }
            
        }

        private bool GetAPIData<T>(string resource, DateTime lastupdate) where T : IBusinessEntity, new()
        {
            return GetAPIData<T>(resource, lastupdate, _defaultpagesize);
        }
        private bool GetAPIData<T>(string resource) where T : IBusinessEntity, new()
        {
            return GetAPIData<T>(resource, minDate);
        }

        /// <summary>
        /// Same paging as GetAPIData, but each page lists the ids of items deleted since
        /// lastupdate, and each id is passed to Database.DeleteItem&lt;T&gt;. Any exception returns
        /// false, and deletions made before it remain.
        /// </summary>
        public bool DeleteAPIData<T>(string resource, DateTime lastupdate, int pagesize) where T : IBusinessEntity, new()
        {
            try
            {
                // Uses the same two-hour step back as GetAPIData.
                lastupdate = lastupdate.AddMinutes(-120);
                var ret = _restClient.Execute<ListResponse<string>>(_baseUrl, HttpMethod.Get,
                                            resource + "/deletedsince?ticks=" + lastupdate.Ticks + "&pagesize=" + pagesize + "&page=1");
                if (ret.Data.Total > 0)
                {
                    foreach (var each in ret.Data.List)
                    {
                        Database.DeleteItem<T>(each);
                    }
                }

                int pages = ret.Data.Total / ret.Data.PageSize;
                if (ret.Data.Total % ret.Data.PageSize > 0)
                {
                    pages++;
                }
                for (int i = 2; i <= pages; i++)
                {
                    ret = _restClient.Execute<ListResponse<string>>(_baseUrl, HttpMethod.Get,
                                            resource + "/deletedsince?ticks=" + lastupdate.Ticks + "&pagesize=" + pagesize + "&page=" + i);
                    if (ret.Data.Total > 0)
                    {
                        foreach (var each in ret.Data.List)
                        {
                            Database.DeleteItem<T>(each);
                        }
                    }
                }

            } catch (Exception)
            {
                return false;
            }
            
            return true;
        }

        private bool DeleteAPIData<T>(string resource, DateTime lastupdate) where T : IBusinessEntity, new()
        {
            return DeleteAPIData<T>(resource, lastupdate, _defaultpagesize);
        }

        private bool DeleteAPIData<T>(string resource) where T : IBusinessEntity, new()
        {
            return DeleteAPIData<T>(resource, minDate);
        }



        /// <summary>
        /// Requests "{resource}/{id}/?zoom=8" and returns the parsed item; a 404 from the GET gives
        /// default(T).
        /// </summary>
        public T GetAPIItem<T>(string resource, string id)
        {
            try
            {
                var ret = _restClient.Execute<T>(_baseUrl, HttpMethod.Get,
                                            resource + "/" + id + "/?zoom=" + ZOOMLEVEL.ToString());
                return ret.Data;
            } catch (WebException e) when ((e.Response as HttpWebResponse)?.StatusCode == HttpStatusCode.NotFound)
            {
                // Only "not found" means the item is gone; any other failure reaches the caller.
            }
            return default(T);
        }

        /// <summary>
        /// Reads one page of up to MAXPAGESIZE entries from "{resource}/{id}/{type}"; entries
        /// beyond that page are never requested, and any failure gives an empty list.
        /// </summary>
        private List<T> GetAPIItemResources<T>(string resource, string type, string id)
        {
            try
            {
                var ret = _restClient.Execute<ListResponse<T>>(_baseUrl, HttpMethod.Get,
                                            resource + "/" + id + "/" + type + "?pagesize=" + MAXPAGESIZE + "&page=1");
                return ret.Data.List;
            } catch (Exception)
            {
                return new List<T>();

            }
        }

        public void CleanPoi()
        {
            IxvaZoDatabase.CleanPoi();
        }


        /// <summary>
        /// Both values must be non-empty. Returns true only when a token with a non-empty key comes
        /// back, and swallowed exceptions give false. _token is replaced even when the returned key
        /// is empty.
        /// </summary>
        public bool Login(string username, string secret)
        {
            bool ret = false;
            if (!string.IsNullOrEmpty(username) && !string.IsNullOrEmpty(secret))
            {
                try
                {
                    _token = GetToken(new Login { UserName = username, Secret = secret });
                    if (_token != null)
                    {
                        ret |= !string.IsNullOrEmpty(_token.TokenKey);
                    }
                } catch (Exception)
                {
                }
            }
            return ret;
        }
        private Token GetToken(Login login)
        {
            CredentialCache credentials = CreateCredentials(login);
            // BaseUrlSecure ends with a slash and Execute adds another, so the request URL is
            // _baseUrl + "//token/basic", the same URI under which CreateCredentials registers the
            // Basic credential.
            var ret = _restClient.Execute<Token>(BaseUrlSecure, HttpMethod.Post,
                                                 "token/basic", new { Description = "IxvaZo iPhone app" }, null, credentials);
            return ret.Data;
        }

        private CredentialCache CreateCredentials(Login login)
        {
            // create login credentials
            CredentialCache credentials = new CredentialCache();
            credentials.Add(new Uri(_baseUrl + "//token/basic"), "Basic",
                                        new NetworkCredential(login.UserName, login.Secret)); return credentials;
        }

        /// <summary>
        /// Builds an Authorization header of the form "token=&lt;key&gt;"; WebHeaderCollection is a
        /// NameValueCollection, so it passes straight into Execute as extra headers.
        /// </summary>
        public WebHeaderCollection CreateValidationHeader(string token)
        {
            WebHeaderCollection header = new WebHeaderCollection();
            header.Add(HttpRequestHeader.Authorization, "token=" + token); return header;
        }

        /// <summary>
        /// Builds "{type}/{imageId}", appending "/{size}" when size is positive (for example
        /// "picture/abc/300"), fetches it with Accept set to image/jpeg, and decodes the reply text
        /// as Base64. Any failure, including text that is not valid Base64, returns null.
        /// </summary>
        public byte[] GetPicture(string imageId, int size = 0, string type = "picture")
        {
            var restClient = new RestClient.RestClient("application/vnd.svn+json;version=0", "image/jpeg", requestFormat: DataFormat.None);
            restClient.Accept = "image/jpeg";
            restClient.RequestFormat = DataFormat.None;

            string resource = $"{type}/{imageId}";
            if (size > 0) { resource = $"{resource}/{size}"; }

            try
            {
                var ret = restClient.Execute(_baseUrl, HttpMethod.Get, resource);
                var data = ret.StringData;
                var imgbytes = Convert.FromBase64String(data);
                return imgbytes;
            } catch
            {
                return null;
            }
        }
        /// <summary>
        /// Posts the user to "profile" without a token header and returns the Id from the reply, or
        /// an empty string when that Id is empty or any step fails.
        /// </summary>
        public string CreateUser(User user)
        {
             try
            {
                var ret = _restClient.Execute<User>(_baseUrl, HttpMethod.Post,
                                            "profile", user);
                if (!string.IsNullOrEmpty(ret.Data.Id)) return ret.Data.Id; else return string.Empty;

            } catch
            {
                return string.Empty;
            }

        }

    }
}
