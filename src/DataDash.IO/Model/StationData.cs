/*
 * Holds a network station record (name, address, port, line and kind) stored with LiteDB, whose
 * equality rests solely on its Guid Id. New records get a fresh Id and the current time, stored
 * records are rebuilt with their saved values, and From makes a copy under a new Id.
 */
using System;
using LiteDB;

namespace DataDash.IO.Model
{
    public class StationData
    {
        public StationData()
        {
        }
        
        public StationData(
            string name,
            string address,
            ushort port,
            string lineName,
            StationKind? kind)
        {
            Name = name;
            Address = address;
            Port = port;
            LineName = lineName;
            Kind = kind;
            DateAdded = DateTime.Now;
            Id = Guid.NewGuid();
        }
        
        /// <summary>
        /// LiteDB calls this constructor when loading, so Id and DateAdded come back as stored
        /// instead of being regenerated.
        /// </summary>
        [BsonCtor]
        public StationData(
            Guid id,
            string name,
            string address,
            ushort port,
            string lineName,
            StationKind? kind,
            DateTime dateAdded)
        {
            Id = id;
            Name = name;
            Address = address;
            Port = port;
            LineName = lineName;
            Kind = kind;
            DateAdded = dateAdded;
        }

        public Guid Id { get; set; }
        public string Name { get; set; }
        public string Address { get; set; }
        /// <summary>
        /// The defaults of 19336 and Other only survive the parameterless constructor; the other
        /// constructors overwrite both, and a null kind stays null.
        /// </summary>
        public ushort Port { get; set; } = 19336;
        public string LineName { get; set; }
        public StationKind? Kind { get; set; } = StationKind.Other;
        public DateTime DateAdded { get; set; }

        /// <summary>
        /// Copies every value including DateAdded but assigns a new Id, so the copy never equals
        /// the original under Equals.
        /// </summary>
        public static StationData From(StationData stationData)
        {
            return new(
                Guid.NewGuid(),
                stationData.Name,
                stationData.Address,
                stationData.Port,
                stationData.LineName,
                stationData.Kind,
                stationData.DateAdded);
        }
        
        private bool Equals(StationData other)
        {
            return Id.Equals(other.Id);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            return obj.GetType() == typeof(StationData) && Equals((StationData)obj);
        }

        public override int GetHashCode()
        {
            return Id.GetHashCode();
        }
    }
}
