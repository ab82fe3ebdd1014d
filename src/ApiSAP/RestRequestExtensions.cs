/*
 * Turns each public property of an object into an HTTP header on a RestSharp request, using the
 * property name as the header name and its value as the header value, instead of serializing the
 * object as a body.
 */
using RestSharp;
using System.Reflection;

namespace CyroNor.ApiSAP
{
    public static class RestRequestExtensions
    {
        public static void AddJsonBodyAsHttpHeaders(this RestRequest request, object body)
        {
            foreach (PropertyInfo property in body.GetType().GetProperties())
            {
                request.AddParameter(property.Name, property.GetValue(body), ParameterType.HttpHeader);
            }
        }
    }
}
