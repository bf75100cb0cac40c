using QuaviRex.Helpers;
using Xunit;

namespace Tests.QuaviRexTests
{
	/// <summary>
	/// Stripping an activity type's prefix ("(Call) ..." or "Call-...") from a subject.
	/// </summary>
	public class ActivityTypeDataTests
	{
		// A subject that is only the start of a prefix, or exactly a name with a dash in it, has no
		// prefix to strip and stays as it is.
		[Theory]
		[InlineData("Call", "(Call")]
		[InlineData("To-Do", "To-Do")]
		public void SubjectWithoutTextAfterTheNameIsKept(string sName, string sSubject)
		{
			ActivityTypeData data = new ActivityTypeData { Name = sName };

			Assert.Equal(sSubject, data.StripType(sSubject));
		}
	}
}
