using ILRuntime.Runtime.Enviorment;

/// <summary>
/// Lets a hot-fix iterator run as a coroutine.
/// </summary>
public class CoroutineAdapter : CrossBindingAdaptor
{
}
