using QuaviRex.Helpers;
using Xunit;

using Parameters = QuaviRex.Helpers.SellazaPipeHelper.SellazaPipeParameters;

namespace Tests.QuaviRexTests
{
	/// <summary>
	/// The framing of pipe messages between the add-in and the program: each parameter is its
	/// length in 4 bytes followed by its bytes.
	/// </summary>
	public class SellazaPipeTests
	{
		// A message from the add-in (DPCHelper) as the program (App.OnPipeMessage) reads it.
		[Fact]
		public void MessageReadsBackInOrder()
		{
			Parameters message = new Parameters();
			message.WriteParameterInt((int)SellazaPipeHelper.DataType.OutlookData);
			message.WriteParameterInt(42);
			message.WriteParameterString("Grüße, Anne");
			message.WriteParameterBinary(new byte[] { 1, 2, 3 });
			byte[] data = message.GetOutput();

			Assert.Equal(4 + 4 + 4 + 4 + 4 + 22 + 4 + 3, data.Length);
			Parameters read = new Parameters(data);
			Assert.True(read.ReadParameterInt(out int iType));
			Assert.Equal(4, iType);
			Assert.True(read.ReadParameterInt(out int iMessage));
			Assert.Equal(42, iMessage);
			Assert.True(read.ReadParameterString(out string sText));
			Assert.Equal("Grüße, Anne", sText);
			Assert.True(read.ReadParameterBinary(out byte[] cbData));
			Assert.Equal(new byte[] { 1, 2, 3 }, cbData);
			Assert.False(read.ReadParameterInt(out iMessage));
		}

		// A parameter of another type, or an empty one, reads as failure but is used up; a missing
		// binary leaves no slot.
		[Fact]
		public void WrongOrEmptyParameterIsSkipped()
		{
			Parameters message = new Parameters();
			message.WriteParameterString("text");
			message.WriteParameterString("");
			message.WriteParameterBinary(null);
			message.WriteParameterInt(7);

			Parameters read = new Parameters(message.GetOutput());
			Assert.False(read.ReadParameterInt(out int iValue));
			Assert.False(read.ReadParameterString(out string sText));
			Assert.Equal("", sText);
			Assert.True(read.ReadParameterInt(out iValue));
			Assert.Equal(7, iValue);
		}
	}
}
