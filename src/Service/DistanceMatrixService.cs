/*
 * Fetches a distance-matrix JSON response from a caller-built URL, stores the parsed result in a
 * shared static field, and reads the first travel duration's text from it.
 * CheckTravelDurationToPoint must complete before GetTravelTimeText can return anything.
 */
using DrameNex.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace DrameNex.Service
{
    static class DistanceMatrixService
    {
        public static DistanceMatrixRoot _postDistanceMatrix;
        public static async Task CheckTravelDurationToPoint(string url)
        {

            var client = new HttpClient();
            var response = "";

            try
            {
                response = await client.GetStringAsync(url);
            }
            finally
            {
                // Parsing and disposal sit in finally, so they run even when the request throws; a
                // request exception is not caught here.
                _postDistanceMatrix = JsonConvert.DeserializeObject<DistanceMatrixRoot>(response);
                client.Dispose();
            }
        }
        public static string GetTravelTimeText()
        {
            try
            {
                // Reads the first element of the first row. Any missing level throws and is
                // caught, giving null.
                return _postDistanceMatrix.Rows[0].Elements[0].Duration.Text;
            }
            catch (Exception)
            {

            }
            return null;

        }
    }

    public class DistanceToPoint
    {
        public string Text { get; set; }
        public int Value { get; set; }
    }

    public class Duration
    {
        public string Text { get; set; }
        public int Value { get; set; }
    }

    public class Element
    {
        public DistanceToPoint Distance { get; set; }
        public Duration Duration { get; set; }
        public string Status { get; set; }
    }

    public class Row
    {
        public List<Element> Elements { get; set; }
    }
    public class DistanceMatrixRoot
    {
        public List<string> DestinationAddresses { get; set; }
        public List<string> OriginAddresses { get; set; }
        public List<Row> Rows { get; set; }
        public string Status { get; set; }
    }
}
