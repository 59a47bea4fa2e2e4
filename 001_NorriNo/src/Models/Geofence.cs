/*
 * Ties an employee guid and location id to a geofence identifier, its settings and the circular
 * region from the geofence plugin.
 */
using System;
using Plugin.Geofence.Abstractions;
using NorriNo.Business;
using PelbeRa.Core.Models;

namespace NorriNo.Models
{
    public class Geofence
    {
        public Guid EmployeeGuid;
        public string LocationId;
        public string Identifier;
        public GeofenceSettings GeofenceSettings { get; set; }
        public GeofenceCircularRegion CircularRegion { get; set; }
    }
}
