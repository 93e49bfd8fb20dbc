/// <summary>
/// Two store kinds; Regular, value 0, is the default of unset fields.
/// </summary>
public enum StoreTypes
{
	Regular,
	Dojo
}
