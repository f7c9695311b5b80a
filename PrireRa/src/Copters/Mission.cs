/*
 * Holds one mission item: a flight command, a position, four numeric parameters and a sequence
 * index. It is an observable object, and static factories build preset items from it. Each factory
 * creates a Mission and sets only the fields its command uses, through the property setters, then
 * returns it as IMission with every other field left at zero. None of the factories sets Sequence,
 * so a caller that orders items must assign it afterwards. Most setters hand the property name,
 * the backing field and the new value to the base class's Set rather than writing the field
 * themselves.
 */
using PrireRa.Geography;
using System.Runtime.CompilerServices;

namespace PrireRa.Copters
{
    public class Mission : EHObservableObject, IMission
    {
        /// <summary>
        /// Backing fields start at their type's default, so an item built by a factory keeps zero
        /// in every field that factory leaves unset.
        /// </summary>
        private float _Altitude;
        private FlightCommand _Command;
        private double _Latitude;
        private double _Longitude;
        private float _Param1;
        private float _Param2;
        private float _Param3;
        private float _Param4;
        private ushort _Sequence;
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Mission()
        {
        }

        public float Altitude
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._Altitude;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                // The string passed here is the name the base class receives. It is not derived
                // from the property, so it has to be kept equal to the property name by hand.
                base.Set<float>("Altitude", ref this._Altitude, value);
            }
        }

        public FlightCommand Command
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._Command;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                base.Set<FlightCommand>("Command", ref this._Command, value);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static IMission CreateInitializeMission()
        {
            // An initialize item is a Waypoint whose latitude, longitude and altitude are all left
            // at zero.
            return new Mission() { Command = FlightCommand.Waypoint };
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static IMission CreateLandMission()
        {
            // Land, like ReturnToLaunch below, carries only its command; position and parameters
            // stay zero.
            return new Mission() { Command = FlightCommand.Land };
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static IMission CreateLoiterTimeMission(double lat, double lng, float alt, int time, float radius, float desiredYaw)
        {
            // The int time is widened to float in Param1: 30 becomes 30f, and values above
            // 16,777,216 can round. Radius goes to Param3 and yaw to Param4, while Param2 stays
            // zero.
            return new Mission() { Command = FlightCommand.LoiterTime, Latitude = lat, Longitude = lng, Altitude = alt, Param1 = time, Param3 = radius, Param4 = desiredYaw };
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static IMission CreateLoiterTurnsMission(double lat, double lng, float alt, int turns, float radius, float desiredYaw)
        {
            // Same layout as the loiter-time item, with the turn count in Param1 instead of the
            // time.
            return new Mission() { Command = FlightCommand.LoiterTurns, Latitude = lat, Longitude = lng, Altitude = alt, Param1 = turns, Param3 = radius, Param4 = desiredYaw };
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static IMission CreateReturnToLaunchMission()
        {
            return new Mission() { Command = FlightCommand.ReturnToLaunch };
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static IMission CreateTakeOffMission()
        {
            // Take-off carries a fixed altitude of 10 and no position.
            return new Mission() { Command = FlightCommand.TakeOff, Altitude = 10f };
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static IMission CreateWaypointMission(ILocation loc)
        {
            // Copies the three coordinates out of the location and defers to the numeric overload,
            // so both overloads build identical items. loc is dereferenced directly, so a null
            // location throws NullReferenceException.
            return CreateWaypointMission(loc.Latitude, loc.Longitude, loc.Altitude);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static IMission CreateWaypointMission(double lat, double lng, float alt)
        {
            return new Mission() { Command = FlightCommand.Waypoint, Latitude = lat, Longitude = lng, Altitude = alt };
        }

        public double Latitude
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._Latitude;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                base.Set<double>("Latitude", ref this._Latitude, value);
            }
        }

        public double Longitude
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._Longitude;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                base.Set<double>("Longitude", ref this._Longitude, value);
            }
        }

        public float Param1
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._Param1;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                base.Set<float>("Param1", ref this._Param1, value);
            }
        }

        public virtual float Param2
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._Param2;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this._Param2 = value;
            }
        }

        public float Param3
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._Param3;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                base.Set<float>("Param3", ref this._Param3, value);
            }
        }

        public float Param4
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._Param4;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                base.Set<float>("Param4", ref this._Param4, value);
            }
        }

        public ushort Sequence
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._Sequence;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                // MissionReader uses this value as the array slot into which a received item is
                // stored.
                base.Set<ushort>("Sequence", ref this._Sequence, value);
            }
        }
    }
}
