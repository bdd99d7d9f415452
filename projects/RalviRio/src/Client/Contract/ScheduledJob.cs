// The client calls the server's job (RalviRio.Common.Types.Job, in Common) ScheduledJob, and uses it and its JobSchedule without the namespace.
global using ScheduledJob = RalviRio.Common.Types.Job;
global using JobSchedule = RalviRio.Common.Types.JobSchedule;
