/*
 * Loads Theme records by id, with a theme type's numeric value used as that id.
 */
namespace FenneNix
{
    public class ThemeService: DataServiceAttributes<Theme>
    {
        public ThemeService(SessionInfo session)
            : base(session, "CssTheme", "Id", RecordTypeEnum.Theme, true) { }

        public Theme GetThemeByThemeType(ThemeTypeEnum type)
        {
            return Load((int)type);
        }
    }
}
