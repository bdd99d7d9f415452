/// <summary>
/// One boolean final check that an implementing object runs on demand.
/// </summary>
internal interface IFinalCheckable
{
    bool DoFinalCheck();
}
