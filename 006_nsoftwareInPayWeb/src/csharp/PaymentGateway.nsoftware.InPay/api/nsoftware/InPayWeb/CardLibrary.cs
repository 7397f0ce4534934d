namespace PaymentGateway
{
    /// <summary>
    /// Internal Card.
    /// </summary>
    internal sealed class CardBrand
	{
        /// <summary>
        /// card lib id.
        /// </summary>
		internal int Id;

        /// <summary>
        /// card lib name.
        /// </summary>
		internal string Name;

        /// <summary>
        /// card lib iinrange
        /// </summary>
		internal string[] Prefixes;

        /// <summary>
        /// card lib validlength.
        /// </summary>
		internal int[] Lengths;

        /// <summary>
        /// card lib category.
        /// </summary>
		internal int Category;

        /// <param name="id">card lib id.</param>
        /// <param name="name">card lib name.</param>
        /// <param name="prefixes">card lib iinrange.</param>
        /// <param name="lengths">card lib validlength</param>
        /// <param name="category">card lib category.</param>
        internal CardBrand(int id, string name, string[] prefixes, int[] lengths, int category)
		{
			this.Id = id;
			Name = name;
			Prefixes = prefixes;
			Lengths = lengths;
			this.Category = category;
		}

    }

    /// <summary>
    /// Internal Simple Card Lib.
    /// </summary>
    internal sealed class CardBrandTable
    {
        /// <summary>
        /// Static constructor.
        /// </summary>
        static CardBrandTable()
        {
            // Ids are not unique per entry: both Diners entries use 5 and both Maestro entries use
            // 8, so an Id alone does not pick one entry.
            CardBrand[] brands = new CardBrand[12];
            // Every Lengths array has four slots, with -1 filling the unused ones; Visa accepts 13
            // or 16 digits.
            brands[0] = new CardBrand(1, "Visa", new string[] { "4" }, new int[] { 13, 16, -1, -1 }, 0);
            // These prefixes all begin with "4", so they also match Visa, which comes earlier in
            // the array.
            brands[1] = new CardBrand(7, "Visa Electron", new string[] { "4026", "417500", "4405", "4508", "4844", "4913", "4917" }, new int[] { 16, -1, -1, -1 }, 1);
            brands[2] = new CardBrand(2, "MasterCard", new string[] { "51", "52", "53", "54", "55" }, new int[] { 16, -1, -1, -1 }, 0);
            brands[3] = new CardBrand(3, "American Express", new string[] { "34", "37" }, new int[] { 15, -1, -1, -1 }, 0);
            brands[4] = new CardBrand(4, "Discover", new string[] { "6011", "65", "64", "622" }, new int[] { 16, -1, -1, -1 }, 2);
            brands[5] = new CardBrand(6, "Japan Credit Bureau (JCB)", new string[] { "35" }, new int[] { 16, -1, -1, -1 }, 0);
            brands[6] = new CardBrand(5, "Diners Club Carte Blanche", new string[] { "300", "301", "302", "303", "304", "305" }, new int[] { 14, -1, -1, -1 }, 0);
            brands[7] = new CardBrand(5, "Diners Club International", new string[] { "36" }, new int[] { 14, -1, -1, -1 }, 0);
            brands[8] = new CardBrand(9, "China UnionPay", new string[] { "62", "88" }, new int[] { 16, 17, 18, 19 }, 1);
            brands[9] = new CardBrand(10, "Irish Laser Card", new string[] { "6304", "6706", "6709", "6771" }, new int[] { 16, 17, 18, 19 }, 1);
            // Maestro is split by length: the 12 to 15 digit entry includes prefix "6304", which
            // Irish Laser Card also uses, while the 16 to 19 digit entry omits it.
            brands[10] = new CardBrand(8, "Maestro International", new string[] { "50", "5893", "67", "0604", "6390", "5612", "6304" }, new int[] { 12, 13, 14, 15 }, 0);
            brands[11] = new CardBrand(8, "Maestro International", new string[] { "50", "5893", "67", "0604", "6390", "5612" }, new int[] { 16, 17, 18, 19 }, 0);
            Brands = brands;
		}

        /// <summary>
        /// Card libraries.
        /// </summary>
        public static CardBrand[] Brands;

    }
}
