/*
 * Enums for a request body's format and its HTTP verb.
 */
namespace IxvaZo.RestClient
{
    public enum DataFormat
    {
        Json,
        Xml,
        None
    }

    public enum HttpMethod
    {
        Get,
        Post,
        Put,
        Delete
    }
}
