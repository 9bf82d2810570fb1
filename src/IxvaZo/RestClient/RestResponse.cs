/*
 * Holds the text of an HTTP reply and, in RestResponse<T>, the object parsed from it.
 * FromByteArray and Execute both fill StringData as UTF-8 text, and Deserialize copies that text
 * into a typed instance before parsing it. StreamExtensions supplies the growing-buffer read that
 * Execute relies on.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace IxvaZo.RestClient
{
	public class RestResponse
    {
        HttpWebResponse Response { get; set; }
		public string StringData { get; set; }

        public RestResponse FromByteArray(byte[] data, DataFormat responseFormat)
        {
            StringData = Encoding.UTF8.GetString(data);
            return this;
        }

		/// <summary>
		/// Reads the reply into text. When the server answers with an HTTP error status, the
		/// WebException carries the response, and its body is read into StringData as if the call
		/// had succeeded, so callers see no exception for such replies.
		/// </summary>
		public RestResponse Execute(HttpWebRequest request, DataFormat responseFormat)
		{
			try
			{
				var response = request.GetResponse();
				Response = (HttpWebResponse)response;

				using (var responseStream = response.GetResponseStream())
				{
					StringData = responseStream.GetUTF8ResponseString();
				}
			}
			catch (WebException exError)
			{
				// Only protocol errors carry a response to read; timeouts, name-resolution
				// failures and similar errors are rethrown.
				if (exError.Status != WebExceptionStatus.ProtocolError) 
					throw;



				var response = (HttpWebResponse)exError.Response;

				using (var responseStream = response.GetResponseStream())
				{
					Response = response;
					StringData = responseStream.GetUTF8ResponseString();
				}
			}
			catch (Exception)
			{
				throw;
			}

			return this;
		}
	}

	public class RestResponse<T> : RestResponse
    {
        public T Data { get; set; }

        /// <summary>
        /// Copies StringData from the given response, then parses it as JSON or XML into Data; any
        /// other format throws.
        /// </summary>
        public RestResponse<T> Deserialize(RestResponse response, DataFormat responseFormat)
        {
            this.StringData = response.StringData;
            switch (responseFormat)
            {
                case DataFormat.Json:
					this.Data = JsonConvert.DeserializeObject<T>(response.StringData);
					break;
                case DataFormat.Xml:
					var deserializer = new XmlSerializer(typeof(T));
                    this.Data = (T)deserializer.Deserialize(new StringReader(response.StringData));
                    break;
                default:
                    throw new Exception("Invalid requestFormat");
            }
            return this;
        }
    }

	public static class StreamExtensions
	{
		/// <summary>
		/// Reads the whole stream into a buffer that starts at 1024 bytes and doubles whenever it
		/// fills, then trims it to the bytes actually read. Example: a 1500-byte reply fills 1024
		/// bytes, the buffer grows to 2048, 476 more bytes are read, and the buffer is trimmed to
		/// 1500. The stream is disposed here.
		/// </summary>
		public static string GetUTF8ResponseString(this Stream webRequestStream)
		{
			var buffer    = new byte[0x400];
			var responseSize = 0;

			using (webRequestStream)
			{
				while (true)
				{
					int amtRead = webRequestStream.Read(buffer, responseSize, buffer.Length - responseSize);
					if (amtRead == 0)
						break;

					responseSize += amtRead;

                    if (responseSize == buffer.Length)
                    {
                        Array.Resize(ref buffer, buffer.Length * 2);
                    }
				}

				Array.Resize(ref buffer, responseSize);
			}

			return Encoding.UTF8.GetString(buffer);
		}
	}
}
