namespace ELVODEX
{
    /// <summary>Base of the pages shown without login (login, register, notifications).</summary>
    public class PublicPageModel
    {
        public PublicPageModel()
        {
            Layout = LayoutEnum.Public;
        }

        public string PageTitle { get; set; }

        public LayoutEnum Layout { get; set; }
    }

    /// <summary>A legal document (terms, beta agreement) rendered to HTML.</summary>
    public class LegalPageModel : PublicPageModel
    {
        public string Html { get; set; }
    }

    /// <summary>Two values handed back together (quantity and bin count of a line).</summary>
    public class cb<T1, T2>
    {
        public cb(T1 first, T2 second)
        {
            First = first;
            Second = second;
        }

        public T1 First { get; set; }

        public T2 Second { get; set; }
    }
}
