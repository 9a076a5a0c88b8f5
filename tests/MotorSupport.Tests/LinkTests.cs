/*
 * Checks through ToolConfigVM that the fixture already has the port open and selected, that a new
 * baud rate keeps it open, and that a port that does not exist neither opens nor changes the
 * selection. It ends by reopening the port through the fixture.
 */
using MotorSupport.Comm;
using MotorSupport.Menu;
using Xunit;

namespace MotorSupport.Tests
{
	/// <summary>
	/// ToolConfig: the port opens on choice and reopens on a new baud rate.
	/// </summary>
	[Collection("drive")]
	public class ToolConfigTests
	{
		private readonly DriveFixture _fx;
		public ToolConfigTests(DriveFixture fx) { _fx = fx; }

		[Fact]
		public void PortChoiceOpensAndBaudrateReopens()
		{
			var commManage = CommManage.GetInstance();
			var vm = new ToolConfigVM();
			Assert.True(commManage.IsOpen());
			Assert.Equal(_fx.PortPath, vm.PortSelect);

			vm.Baudrate = 115200;
			Assert.True(commManage.IsOpen());
			Assert.Equal(115200, vm.Baudrate);
			vm.Baudrate = 2000000;

			// 存在しないポートは開けず、選択は変わらない
			commManage.Close();
			vm.PortSelect = "/dev/does-not-exist";
			Assert.False(commManage.IsOpen());
			Assert.Equal(_fx.PortPath, vm.PortSelect);
			// The Close and the failed choice leave the port shut, so it is reopened for later
			// tests.
			_fx.Open();
		}
	}
}
