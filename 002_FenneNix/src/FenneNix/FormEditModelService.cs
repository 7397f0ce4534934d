namespace FenneNix
{
    public class FormEditModelService : FormTemplateService
    {
        public FormEditModelService(SessionInfo session)
            : base(session)
        { }

        /// <summary>
        /// Sets FormContainerJson to NULL which will be interpretted at run time to mean the system default settings should be used.
        /// </summary>
        /// <param name="id"></param>
        public void RevertToDefaultFormContainerJson(int id)
        {
            DBConn c = AppSession.GetDBContext();
            // Disposing the connection closes it after the update, even if the update throws.
            using (c.Connection)
            {
                // A null FormContainerJson means the system default layout is used.
                string sql = string.Format("UPDATE [SavedTemplate] SET FormContainerJson = null  WHERE Id = {0}", id);
                c.ExecNonQuery(sql);
            }
        }
    }
}
