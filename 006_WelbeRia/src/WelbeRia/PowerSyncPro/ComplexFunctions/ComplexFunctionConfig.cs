namespace WelbeRia.PowerSyncPro.ComplexFunctions;

/// <summary>Settings of the "ComplexExpressions" section.</summary>
public class ComplexFunctionConfig
{
}
