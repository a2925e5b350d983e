/// <summary>
/// Holds one shared compile-time constant, a Z-position padding of one unit.
/// </summary>
public class AEConf
{
	public const float ZPosPadding = 1;
}
