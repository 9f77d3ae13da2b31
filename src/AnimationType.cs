/// <summary>
/// Names the two animation modes, Linear and Interpolated.
/// </summary>
public enum AnimationType
{
	Linear, Interpolated
}
