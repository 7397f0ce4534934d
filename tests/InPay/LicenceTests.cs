using nsoftware.InPay;
using Xunit;

namespace Tests.InPay {
	// The licence check stays in force: no key is made or accepted, and the first guarded call refuses
	// with the component's own exception before any engine work is done.
	public class LicenceTests {
		[Fact]
		public void Level2_without_key_refuses_before_building_the_aggregate() {
			Level2 level2 = new Level2();
			level2.PONumber = "PO-1";
			InPayLevel2Exception error = Assert.Throws<InPayLevel2Exception>(() => level2.GetAggregate());
			Assert.Contains("license", error.Message);
			Assert.Equal("", level2.RuntimeLicense);
		}

		[Fact]
		public void Level3_with_a_made_up_key_is_refused_in_the_constructor() {
			Assert.Throws<InPayLevel3Exception>(() => new Level3("ABCD-1234-EFGH"));
		}

		[Fact]
		public void Setting_RuntimeLicense_does_not_pass_the_check() {
			Level3 level3 = new Level3();
			level3.RuntimeLicense = "0123456789ABCDEF";
			Assert.Throws<InPayLevel3Exception>(() => level3.GetAggregate());
			Assert.Throws<InPayLevel3Exception>(() => level3.Config("NodeID"));
		}
	}
}
