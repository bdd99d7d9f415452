// 002 calls the server's job (001 RalviRio.Common.Types.Job, in Common) ScheduledJob, and uses it and its JobSchedule without the namespace.
global using ScheduledJob = RalviRio.Common.Types.Job;
global using JobSchedule = RalviRio.Common.Types.JobSchedule;
