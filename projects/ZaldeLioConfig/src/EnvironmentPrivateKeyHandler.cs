/// <summary>
/// Delegate that receives a deployment environment and its private key bytes.
/// </summary>
public delegate void EnvironmentPrivateKeyHandler(DeploymentEnvironment environment, byte[] privateKey);
