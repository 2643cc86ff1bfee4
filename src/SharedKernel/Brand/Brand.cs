/*
 * Lists the brands as an enum that serializes to and from JSON by member name. Members have no
 * explicit values, so their numbers follow declaration order from zero, and inserting a member
 * shifts every number after it.
 */
using System.Text.Json.Serialization;

namespace Torvovex.SharedKernel.Brand
{
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public enum Brand
    {
        CrystalTravelUK,
        LoveCuba,
        ParamountCruises,
        TravelCenter,
        WorldAirfares,
        MabuhayTravel,
        EsperanzaTravel,
        BusinessClassTravel,
        CrystalTravelUS,
        NetFlightFares,
        AirTravelGuide,
        AffordableLuxuryTravel,
        Fendarix,
        Test,
        TravelCenterUS,
        MoreRoomsUK,
        MoreRoomsUS,
        SelriraTravel,
        CrystalCorporateUK,
        CrystalTravelUKOnline,
        CrystalTravelUSOnline,
        FenteTiaUS,
        TorvovexHeadOffice,
        Lorlato,
        SamTravel,
        BelmerenTravel
    }
}
