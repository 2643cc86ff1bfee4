/*
 * Converts the AwsRegion enum into the AWS SDK's RegionEndpoint, which the SNS sink uses to build
 * its client.
 */
using Amazon;

namespace Torvovex.SharedKernel.ErrorReporting.AlertSink.AwsSns
{
    public static class AwsRegionExtensions
    {
        public static RegionEndpoint GetRegionEndpoint(this AwsRegion type)
        {
            // Each defined member maps to the endpoint of the same name. Any other value, such as
            // zero from an unset configuration or a cast integer, falls through to EUWest1 instead
            // of throwing. An AwsRegion member added without its own case here would likewise
            // publish to EUWest1.
            return type switch
            {
                AwsRegion.USEast1 => RegionEndpoint.USEast1,
                AwsRegion.AFSouth1 => RegionEndpoint.AFSouth1,
                AwsRegion.MESouth1 => RegionEndpoint.MESouth1,
                AwsRegion.CACentral1 => RegionEndpoint.CACentral1,
                AwsRegion.CNNorthWest1 => RegionEndpoint.CNNorthWest1,
                AwsRegion.CNNorth1 => RegionEndpoint.CNNorth1,
                AwsRegion.USGovCloudWest1 => RegionEndpoint.USGovCloudWest1,
                AwsRegion.USGovCloudEast1 => RegionEndpoint.USGovCloudEast1,
                AwsRegion.APSoutheast2 => RegionEndpoint.APSoutheast2,
                AwsRegion.APSoutheast1 => RegionEndpoint.APSoutheast1,
                AwsRegion.APSouth1 => RegionEndpoint.APSouth1,
                AwsRegion.APNortheast3 => RegionEndpoint.APNortheast3,
                AwsRegion.SAEast1 => RegionEndpoint.SAEast1,
                AwsRegion.APNortheast1 => RegionEndpoint.APNortheast1,
                AwsRegion.APNortheast2 => RegionEndpoint.APNortheast2,
                AwsRegion.USWest1 => RegionEndpoint.USWest1,
                AwsRegion.USWest2 => RegionEndpoint.USWest2,
                AwsRegion.EUNorth1 => RegionEndpoint.EUNorth1,
                AwsRegion.EUWest1 => RegionEndpoint.EUWest1,
                AwsRegion.USEast2 => RegionEndpoint.USEast2,
                AwsRegion.EUWest3 => RegionEndpoint.EUWest3,
                AwsRegion.EUCentral1 => RegionEndpoint.EUCentral1,
                AwsRegion.EUSouth1 => RegionEndpoint.EUSouth1,
                AwsRegion.APEast1 => RegionEndpoint.APEast1,
                AwsRegion.EUWest2 => RegionEndpoint.EUWest2,
                _ => RegionEndpoint.EUWest1
            };
        }
    }
}
