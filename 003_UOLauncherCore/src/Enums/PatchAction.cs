namespace UOLauncher.Core.Enums;

/// <summary>
/// The kind of change a patch applies to a single file.
/// </summary>
public enum PatchAction
{
    Add,
    Update,
    Delete
}
