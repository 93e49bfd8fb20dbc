// Marks the managers that LoadRequiredAssets spawns once and finds again with InterfaceHelper.
public interface IAssetable
{
}
