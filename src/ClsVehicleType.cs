/*
 * Plain data type for a vehicle type, shown by its name.
 */
namespace MyResident
{
    public class ClsVehicleType
    {
        public string VehicleType { get; set; }
        public override string ToString()
        {
            return VehicleType;
        }
    }
}
