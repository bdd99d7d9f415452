// The job scheduler's contract types live in RalviRio.Common.Types (Common); the server's global-namespace files name them unqualified.
global using Job = RalviRio.Common.Types.Job;
global using JobSchedule = RalviRio.Common.Types.JobSchedule;
global using JobStatus = RalviRio.Common.Types.JobStatus;
global using JobStatusCollection = RalviRio.Common.Types.JobStatusCollection;
global using ScheduleKind = RalviRio.Common.Types.ScheduleKind;
