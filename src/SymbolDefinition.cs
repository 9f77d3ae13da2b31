/// <summary>
/// Plain data holder for a symbol name, an image name and an origin point.
/// </summary>
public class SymbolDefinition
{
	public string symbol_name;
	public string image;
	public float origin_x;
	public float origin_y;
}
