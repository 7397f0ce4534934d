namespace FenneNix
{
    public enum FormSectionEnum
    {
        Header = 1,
        Items = 2,
        Footer = 3,
        Primary = 4
    }

    public enum FormSubSectionEnum
    {
        Company = 1,
        DocBasic = 2,
        Address1 = 3,
        Address2 = 4,
        Contact = 5,
        DocDetail = 6,
        Summary = 7,
        DocFinal = 8,
        CustomMessage = 9,
        ItemSubSection = 10
    }
}
