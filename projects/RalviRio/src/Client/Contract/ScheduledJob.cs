// 002's contract calls the server's job (001 RalviRio.Common.Types.Job, in Common) ScheduledJob: one type, two names.
global using ScheduledJob = RalviRio.Common.Types.Job;
