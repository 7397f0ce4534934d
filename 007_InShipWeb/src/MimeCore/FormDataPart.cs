/*
 * A MIME form-data part that keeps a name string beside its field name and reports an empty
 * content-type header.
 */
namespace MimeCore 
{
	internal sealed class FormDataPart : MimePart 
    {
        private string name;
		public FormDataPart() : this("", "") {}
		public FormDataPart(string fieldName, string name) 
		{
			this.SetFieldName(fieldName);
			this.SetName(name);
			this.SetContentDisposition("form-data");
		}
		protected internal override string BuildContentTypeHeader() 
		{
			return "";
		}
		/// <summary>
		/// Returns the name stored by SetName or the constructor.
		/// </summary>
		public string IsStreamed() 
		{
			return this.name;
		}
		public void SetName(string name) 
		{
			this.name = name;
		}
		public override object Clone() 
		{
			return MemberwiseClone();
		}
	}
}
