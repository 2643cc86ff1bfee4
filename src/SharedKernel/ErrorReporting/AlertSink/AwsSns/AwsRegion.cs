/*
 * Enumerates the AWS regions the alert sink can target, serialized to JSON by name. Values start
 * at 1, so the default of zero, left when no region is set, matches no member and fails the
 * configuration validator's enum check.
 */
using System.Text.Json.Serialization;

namespace Torvovex.SharedKernel.ErrorReporting.AlertSink.AwsSns
{
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public enum AwsRegion
    {
        USEast1 = 1,
        AFSouth1 = 2,
        MESouth1 = 3,
        CACentral1 = 4,
        CNNorthWest1 = 5,
        CNNorth1 = 6,
        USGovCloudWest1 = 7,
        USGovCloudEast1 = 8,
        APSoutheast2 = 9,
        APSoutheast1 = 10,
        APSouth1 = 11,
        APNortheast3 = 12,
        SAEast1 = 13,
        APNortheast1 = 14,
        APNortheast2 = 15,
        USWest1 = 16,
        USWest2 = 17,
        EUNorth1 = 18,
        EUWest1 = 19,
        USEast2 = 20,
        EUWest3 = 21,
        EUCentral1 = 22,
        EUSouth1 = 23,
        APEast1 = 24,
        EUWest2 = 25
    }
}
