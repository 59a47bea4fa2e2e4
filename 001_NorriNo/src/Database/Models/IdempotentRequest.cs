/*
 * Stores a route, a body and an idempotent key for an employee with a creation time. With no Table
 * attribute, sqlite-net names its table IdempotentRequest after the class.
 */
using System;
using SQLite;

namespace NorriNo.Database.Models
{
    public class IdempotentRequest : BaseEntity
    {
        [Column("idempotent_key")]
        public string IdempotentKey { get; set; }

        [Column("employee_guid")]
        public Guid EmployeeGuid { get; set; }

        [Column("route")]
        public string Route { get; set; }

        [Column("body")]
        public string Body { get; set; }

        [Column("create_date")]
        public DateTimeOffset CreateDate { get; set; }
    }
}
