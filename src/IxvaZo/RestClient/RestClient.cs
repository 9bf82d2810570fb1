/*
 * Sends HTTP requests to "{base URL}/{resource}" and wraps the reply text in a RestResponse.
 * Execute is the main entry point: GET-like calls and POST/PUT go through WebClient, while DELETE
 * is rerouted to RequestExecute, which builds an HttpWebRequest and lets RestResponse.Execute read
 * the reply. Request bodies are serialized according to RequestFormat, and Execute<T> parses the
 * reply text according to ResponseFormat. The Accept and ContentType properties go out with every
 * request, so a caller needing other media types creates a separate instance.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using System.Xml;
using System.Xml.Serialization;
using System.Collections.Specialized;

namespace IxvaZo.RestClient
{
    public class RestClient
	{
		/// <summary>
		/// Overwritten by each Execute and ExecuteAndGetBytes call with its baseUrl argument; those
		/// calls build the request URL from it.
		/// </summary>
		public string BaseUrl { get; set; }

		public DataFormat RequestFormat { get; set; }

		public string Accept { get; set; }

        public string ContentType { get; set; }

		public DataFormat ResponseFormat { get; set; }

		public RestClient(string accept, string contentType, DataFormat requestFormat = DataFormat.Json, DataFormat responseFormat = DataFormat.Json)
		{
			Accept = accept;
			ContentType = contentType;
			RequestFormat = requestFormat;
			ResponseFormat = responseFormat;
		}

		public RestResponse Execute(string baseUrl, HttpMethod method, string resource, object body = null, NameValueCollection headers = null, ICredentials credentials = null)
		{
			this.BaseUrl = baseUrl;
			byte[] values;
			using (WebClient client = new WebClient())
			{
				if (credentials != null)
				{
					client.Credentials = credentials;
				}

				// Caller headers go in first; this instance's Content-Type and Accept are added
				// after them on every call, including GETs.
				if (headers != null)
					client.Headers.Add(headers);
				client.Headers.Add("Content-Type", ContentType);
				client.Headers.Add("Accept", Accept);

				// Only POST and PUT carry a body, and both require one; a null body throws before
				// any request is sent.
				if (method == HttpMethod.Post || method == HttpMethod.Put)
				{
					if (body == null)
						throw new Exception("No body given");

					switch (RequestFormat)
					{
						case DataFormat.Json:
                                string json = JsonConvert.SerializeObject(body);
							byte[] bytes = Encoding.UTF8.GetBytes(json);
							values = client.UploadData(string.Format("{0}/{1}", BaseUrl, resource), method == HttpMethod.Post ? "POST" : "PUT", bytes);
							break;

                        case DataFormat.Xml:
							var xml = new MemoryStream();
							// XmlSerializer writes into the MemoryStream, and the stream's full
							// contents become the upload bytes.
							new XmlSerializer(body.GetType()).Serialize(xml, body);
							values = client.UploadData(string.Format("{0}/{1}", BaseUrl, resource), method == HttpMethod.Post ? "POST" : "PUT", xml.ToArray());
							break;

                        default:
                                // Any format other than Json or Xml sends the body as UTF-8 text;
                                // a body that is not a string becomes null here, and GetBytes
                                // throws ArgumentNullException.
                                var strvalues = Encoding.UTF8.GetBytes(body as string);
							values = client.UploadData(string.Format("{0}/{1}", BaseUrl, resource), method == HttpMethod.Post ? "POST" : "PUT", strvalues);
							break;
					}
				}
				else if (method == HttpMethod.Delete)
				{
					// DELETE bypasses WebClient and returns directly, so RestResponse.Execute
					// reads the reply instead of FromByteArray.
					return WebRequestExecute(baseUrl, HttpMethod.Delete, resource, null, headers, credentials);
				}
				else
				{
					// Every other method, GET included, is sent as a GET through DownloadData.
					values = client.DownloadData(string.Format("{0}/{1}", BaseUrl, resource));
				}

			}
            // The reply bytes are only decoded to text here; parsing into a type happens in
            // Execute<T>.
            return new RestResponse().FromByteArray(values, ResponseFormat);
        }

		/// <summary>
		/// Sends a GET for "{baseUrl}/{resource}" whatever method is passed, using the same header
		/// order as Execute, and returns the raw reply bytes without decoding them.
		/// </summary>
		public byte[] ExecuteAndGetBytes(string baseUrl, HttpMethod method, string resource, object body = null, NameValueCollection headers = null, ICredentials credentials = null)
		{
			this.BaseUrl = baseUrl;
    	    byte[] values;
			using (WebClient client = new WebClient())
			{
                if (credentials != null)
                {
                    client.Credentials = credentials;
                }
				if (headers != null)
					client.Headers.Add(headers);
				client.Headers.Add("Content-Type", ContentType);
				client.Headers.Add("Accept", Accept);

				values = client.DownloadData(string.Format("{0}/{1}", BaseUrl, resource));

			}
			return values;
		}

		/// <summary>
		/// Joins baseUrl and resource with a slash and hands the URL to RequestExecute; unlike
		/// Execute, it leaves the BaseUrl property unchanged.
		/// </summary>
		public RestResponse WebRequestExecute(string baseUrl, HttpMethod method, string resource, object body = null, NameValueCollection headers = null, ICredentials credentials = null)
		{
			var url = string.Format("{0}/{1}", baseUrl, resource);
			return RequestExecute(url, method, body, headers, credentials);
		}

		public RestResponse RequestExecute(string url, HttpMethod method, object body = null, NameValueCollection headers = null, ICredentials credentials = null)
		{
			var request = (HttpWebRequest)WebRequest.Create(url);

			request.Accept = Accept;
			request.ContentType = ContentType;
			request.Method = GetHttpMethodText(method);
			if (headers != null)
				request.Headers.Add(headers);
			if (credentials != null)
			{
				request.Credentials = credentials;
			}

			// If we are posting, we need to write the body to the request stream
			if (method == HttpMethod.Post || method == HttpMethod.Put)
			{
				if (body == null)
					throw new Exception("No body given");

				// The request stream is opened before the body is written into it, and it is
				// disposed at the end of this block, before the response is requested below.
				using var requestStream = request.GetRequestStream();
				switch (RequestFormat)
				{
					case DataFormat.Json:
						string json = JsonConvert.SerializeObject(body);
						byte[] data = new UTF8Encoding().GetBytes(json);

						requestStream.Write(data, 0, data.Length);
						break;

					case DataFormat.Xml:
						var serializer = new XmlSerializer(body.GetType());
						// XML is serialized straight into the request stream, with no intermediate
						// buffer.
						serializer.Serialize(requestStream, body);
						break;
					case DataFormat.None:
						// Under None, only a Stream body is written, as Base64 text; any other
						// body leaves the request with no body.
						if (body is Stream)   // image as octetstream
						{

							var imgStream = (Stream)body;

							// ToBase64Transform turns each 3-byte input block into 4 Base64 bytes.
							// Example: a 10-byte stream runs the loop at offsets 0, 3 and 6 and
							// writes 12 bytes, then the final block encodes the last byte as 4
							// padded bytes, giving 16 in all.
							var transform = new System.Security.Cryptography.ToBase64Transform();
							int offset = 0;
							int inBlockSize = transform.InputBlockSize;
							int outBlockSize = transform.OutputBlockSize;
							var output = new byte[outBlockSize];
							byte[] input = new byte[imgStream.Length];
							imgStream.Read(input, 0, input.Length);
							// The loop stops with 1 to 3 bytes left, or 0 for an empty stream, so
							// that TransformFinalBlock can add the padding for the tail.
							while (input.Length - offset > inBlockSize)
							{
								transform.TransformBlock(input, offset, inBlockSize, output, 0);
								offset += transform.InputBlockSize;
								requestStream.Write(output, 0, transform.OutputBlockSize);
							}
							output = transform.TransformFinalBlock(input, offset, input.Length - offset);
							requestStream.Write(output, 0, output.Length);
						}
						break;
					default:
						throw new Exception("Invalid requestFormat");
				}
			}
            // Replies with an HTTP error status come back here as a response rather than as an
            // exception; see RestResponse.Execute.
            return new RestResponse().Execute(request, ResponseFormat);
		}

		/// <summary>
		/// Maps the four supported HttpMethod values to their verb strings; any other value throws.
		/// </summary>
		private static string GetHttpMethodText(HttpMethod method)
		{
            string ret;
			switch (method)
			{
				case HttpMethod.Get:
					ret = "GET";
					break;
				case HttpMethod.Post:
					ret = "POST";
					break;
				case HttpMethod.Delete:
					ret = "DELETE";
					break;
				case HttpMethod.Put:
					ret = "PUT";
					break;
				default:
					throw new Exception("Invalid method");
			}
			return ret;
		}

		/// <summary>
		/// Runs Execute, then parses the reply text into Data according to ResponseFormat; a
		/// ResponseFormat other than Json or Xml makes Deserialize throw.
		/// </summary>
		public RestResponse<T> Execute<T>(string baseUrl, HttpMethod method, string resource, object body = null, NameValueCollection headers = null, ICredentials credentials = null)
		{
			var response = Execute(baseUrl, method, resource, body, headers, credentials);
            return new RestResponse<T>().Deserialize(response, ResponseFormat);
		}
	}
}
