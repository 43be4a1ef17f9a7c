/*
 * A read-only name and passed flag, with settable section and stop times.
 */
namespace WeltaTix.Models;

public interface ITrainProgressModel
{
	string Name { get; }

	bool IsPassed { get; }

	DateTime SectionStart { get; set; }

	DateTime SectionEnd { get; set; }

	DateTime StopTime { get; set; }
}
