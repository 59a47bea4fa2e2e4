/*
 * Requires a job only when the org setting is Required and at least one job is available; with no
 * jobs available, a null job passes.
 */
using PelbeRa.Core.Exceptions;
using PelbeRa.Core.Models;

namespace PelbeRa.Core.Validators
{
    public sealed class JobValidator
    {
        public static void ValidateJob(OrgCon orgCon, Job job)
        {
            if ((orgCon.GetJobSetting() == JobSetting.Required) && (orgCon.AvailableJobs.Count > 0) && (job == null))
            {
                throw new ValidationException("Job is required");
            }
        }
    }

}
