/*
 * Deployment stages numbered explicitly, from DEV = 0 up to PROD = 3.
 */
namespace RalviRio.Core
{
	internal enum WebsiteDeploymentEnvironment
	{
		DEV = 0,
		TEST = 1,
		STAGE = 2,
		PROD = 3,
	}
}
