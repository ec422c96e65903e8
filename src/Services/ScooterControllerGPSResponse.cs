/*
 * Reports whether a scooter command ran, with error text and a map feature status; a second class
 * pairs an ignition state with a geometry.
 */
namespace Zalraria.Services
{
    public class ScooterControllerGPSResponse
    {
        public bool ExecutedCommand { get; set; }
        public string Error { get; set; }
        public Zalraria.Models.MapFeature ScooterStatus { get; set; }
    }

    public class ScooterStatusGPS
    {
        public Zalraria.Services.ScooterController.IgnitionState Ignition { get; set; }
        public Zalraria.Models.MapFeatureGeometry Geometry { get; set; }
    }
}
