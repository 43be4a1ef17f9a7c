namespace WeltaTix.Views.Templates.TrainProgress;

/// <summary>
/// A calling point that has a description: the line row, whose description label shows when there is one.
/// </summary>
public class TrainProgressWithDescriptionTemplate : TrainProgressLineTemplate
{
}
