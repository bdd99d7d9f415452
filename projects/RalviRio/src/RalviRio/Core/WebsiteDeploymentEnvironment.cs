/*
 * Internal deployment stages for a website, numbered from 0 (DEV) to 3 (PROD).
 */
namespace RalviRio.Core;

internal enum WebsiteDeploymentEnvironment
{
    DEV,
    TEST,
    STAGE,
    PROD
}
