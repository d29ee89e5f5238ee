using System;
using System.Collections.Generic;

namespace MidaRo.Business.Data.LocalData
{
    /// <summary>
    /// A recorded log: its name, when and on which vehicle it was recorded, and the PIDs it holds.
    /// Its samples are DataLogEntry rows.
    /// </summary>
    public class DataLog
    {
        public int ID { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public DateTime CreatedOn { get; set; }

        public string Platform { get; set; }

        public string VIN { get; set; }

        public ICollection<DataLogPID> DataLogPIDs { get; set; } = new List<DataLogPID>();
    }

    /// <summary>
    /// One PID a log holds, by its offset in the platform's PID definitions.
    /// </summary>
    public class DataLogPID
    {
        public int ID { get; set; }

        public int DataLogID { get; set; }

        public int Offset { get; set; }
    }

    /// <summary>
    /// One sample: the value of the PID at that offset, Time seconds into the log.
    /// </summary>
    public class DataLogEntry
    {
        public int ID { get; set; }

        public int DataLogID { get; set; }

        public double Time { get; set; }

        public int Offset { get; set; }

        public double Value { get; set; }
    }
}
