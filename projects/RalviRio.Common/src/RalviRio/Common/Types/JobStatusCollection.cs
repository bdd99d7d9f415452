/*
 * The status of each scheduled job (JobStatusList): a list of JobStatus, written as its count
 * followed by each status.
 */
using System.Collections.Generic;
using System.IO;

namespace RalviRio.Common.Types
{
    public sealed class JobStatusCollection : List<JobStatus>
    {
        public void Serialize(BinaryWriter writer)
        {
            writer.Write(Count);
            foreach (JobStatus status in this)
            {
                status.Serialize(writer);
            }
        }

        public static JobStatusCollection Deserialize(BinaryReader reader)
        {
            JobStatusCollection collection = new JobStatusCollection();
            int count = reader.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                collection.Add(JobStatus.Deserialize(reader));
            }
            return collection;
        }
    }
}
