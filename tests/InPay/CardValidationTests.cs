using System;
using nsoftware.InPay;
using PaymentGateway;
using Xunit;

namespace Tests.InPay {
	// Card validation (Cardvalidator's engine GatewayWrapper over CardNumberParser), behind the licence check.
	public class CardValidationTests {
		private static GatewayWrapper Validate(string number, int month, int year) {
			GatewayWrapper card = new GatewayWrapper(null, new object());
			card.SetReference(number);
			card.SetCurrencyCode(month);
			card.SetCurrencyExponent(year);
			card.Execute();
			return card;
		}

		[Fact]
		public void Cardvalidator_without_key_refuses_to_validate() {
			Cardvalidator validator = new Cardvalidator();
			validator.CardNumber = "4111111111111111";
			Assert.Throws<InPayCardvalidatorException>(() => validator.ValidateCard());
		}

		[Fact]
		public void A_valid_visa_passes_the_digit_and_date_checks() {
			GatewayWrapper card = Validate("4111 1111-1111 1111", 12, DateTime.Now.Year % 100 + 1);
			Assert.Equal((int)CardvalidatorCardTypes.vctVisa, card.GetStatusCode());
			Assert.Equal("Visa", card.GetMessage());
			Assert.True(card.IsApproved());
			Assert.True(card.HasResult());
			Assert.Equal("4111111111111111", card.GetAuthCode());
		}

		[Fact]
		public void A_mistyped_number_or_past_date_fails_its_check() {
			GatewayWrapper card = Validate("5500000000000005", 1, 10);
			Assert.Equal((int)CardvalidatorCardTypes.vctMasterCard, card.GetStatusCode());
			Assert.False(card.IsApproved());
			Assert.False(card.HasResult());
		}

		[Fact]
		public void Track_one_data_gives_number_expiry_and_name() {
			GatewayWrapper card = new GatewayWrapper(null, new object());
			card.SetTerminalId("%B378282246310005^DOE/JANE^9912101?");
			card.Execute();
			Assert.Equal((int)CardvalidatorCardTypes.vctAmex, card.GetStatusCode());
			Assert.Equal((int)CardvalidatorTrackTypes.ttTrack1, card.GetResultCode());
			Assert.Equal(12, card.GetTransactionId());
			Assert.Equal(99, card.GetSequenceNumber());
			Assert.Equal("DOE/JANE", card.Config("NameOnCard"));
			Assert.True(card.IsApproved());
		}

		[Fact]
		public void A_number_with_letters_is_rejected() {
			GatewayWrapper card = new GatewayWrapper(null, new object());
			card.SetReference("4111x1111");
			Assert.Throws<EngineException>(() => card.Execute());
		}
	}
}
