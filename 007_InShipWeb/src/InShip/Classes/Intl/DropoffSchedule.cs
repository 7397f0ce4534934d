/*
 * Keeps a mode number, a label and three lists of LabelPair entries (normal, effective and
 * exceptional), each paired with a current index. The time and date accessors for a list act on
 * the LabelPair that Z returns for that list's index: the pair's label holds the time and its
 * label value holds the date. The Extend methods append entries. The index setters accept a
 * nonzero index only below the list's H() value, so a list has to be extended before a later index
 * can be chosen. Clone copies each entry, so the copy's entries are independent.
 */
using System;
namespace MimeCore{
	sealed class DropoffSchedule:ICloneable {

		public DropoffSchedule(){
			latestDropoffMode=0;
			normalIndex=0;
			effectiveIndex=0;
			effectiveIndex=0;
		} // new DropoffSchedule
		
		#region Private fields
		int latestDropoffMode;
		TextBuffer label=new TextBuffer();
		ObjectList normalDropoffs=new ObjectList();

		/// <summary>
		/// All three indexes start at 0 (exceptionalIndex from the field default) and change only
		/// through the checked index setters. The Extend methods do not adjust them.
		/// </summary>
		int normalIndex;
		ObjectList effectiveDropoffs=new ObjectList();
		int effectiveIndex;
		ObjectList exceptionalDropoffs=new ObjectList();

		int exceptionalIndex;

		#endregion
		#region Public methods

		public int GetLatestDropoffMode(){
			return latestDropoffMode;
		} // GetLatestDropoffMode

		public string GetLabel(){
			return label.q();
		} // GetLabel

		public int GetNormalDropoffCount(){
			return normalDropoffs.H();
		} // GetNormalDropoffCount
		public int GetNormalDropoffIndex(){
			return normalIndex;
		} // GetNormalDropoffIndex
		public int GetEffectiveDropoffCount(){
			return effectiveDropoffs.H();
		} // GetEffectiveDropoffCount
		public int GetEffectiveDropoffIndex(){
			return effectiveIndex;
		} // GetEffectiveDropoffIndex
		public int GetExceptionalDropoffCount(){
			return exceptionalDropoffs.H();
		} // GetExceptionalDropoffCount
		public int GetExceptionalDropoffIndex(){
			return exceptionalIndex;
		} // GetExceptionalDropoffIndex

		/// <summary>
		/// The effective and exceptional accessors below use the same layout: label for the time,
		/// label value for the date, at their own index.
		/// </summary>
		public string GetNormalLatestDropoffTime(){
			return ((LabelPair)normalDropoffs.Z(normalIndex)).GetLabel();
		} // GetNormalLatestDropoffTime
		public string GetNormalLatestDropoffDate(){
			return ((LabelPair)normalDropoffs.Z(normalIndex)).GetLabelValue();
		} // GetNormalLatestDropoffDate

		public string GetEffectiveLatestDropoffTime(){
			return ((LabelPair)effectiveDropoffs.Z(effectiveIndex)).GetLabel();
		} // GetEffectiveLatestDropoffTime
		public string GetEffectiveLatestDropoffDate(){
			return ((LabelPair)effectiveDropoffs.Z(effectiveIndex)).GetLabelValue();
		} // GetEffectiveLatestDropoffDate
		public string GetExceptionalLatestDropoffTime(){
			return ((LabelPair)exceptionalDropoffs.Z(exceptionalIndex)).GetLabel();
		} // GetExceptionalLatestDropoffTime
		public string GetExceptionalLatestDropoffDate(){
			return ((LabelPair)exceptionalDropoffs.Z(exceptionalIndex)).GetLabelValue();
		} // GetExceptionalLatestDropoffDate
		
		public void SetLatestDropoffMode(int value){
			latestDropoffMode=value;
		} // SetLatestDropoffMode

		public void SetLabel(string value){
			label.SetText(value);
		} // SetLabel

		/// <summary>
		/// Changes the LabelPair that Z returns for normalIndex in place; no entry is added here.
		/// </summary>
		public void SetNormalLatestDropoffTime(string value){
			((LabelPair)normalDropoffs.Z(normalIndex)).SetLabel(value);
		} // SetNormalLatestDropoffTime
		public void SetNormalLatestDropoffDate(string value){
			((LabelPair)normalDropoffs.Z(normalIndex)).SetLabelValue(value);
		} // SetNormalLatestDropoffDate

		public void SetEffectiveLatestDropoffTime(string value){
			((LabelPair)effectiveDropoffs.Z(effectiveIndex)).SetLabel(value);
		} // SetEffectiveLatestDropoffTime
		public void SetEffectiveLatestDropoffDate(string value){
			((LabelPair)effectiveDropoffs.Z(effectiveIndex)).SetLabelValue(value);
		} // SetEffectiveLatestDropoffDate
		
		public void SetExceptionalLatestDropoffTime(string value){
			((LabelPair)exceptionalDropoffs.Z(exceptionalIndex)).SetLabel(value);
		} // SetExceptionalLatestDropoffTime
		public void SetExceptionalLatestDropoffDate(string value){
			((LabelPair)exceptionalDropoffs.Z(exceptionalIndex)).SetLabelValue(value);
		} // SetExceptionalLatestDropoffDate

		/// <summary>
		/// Index 0 always passes; any other index passes only if it is below the list's H() value.
		/// With H() of 3, indexes 1 and 2 pass and 3 throws EngineException 432. With H() of 0,
		/// only 0 passes. The other two index setters apply the same rule to their own lists.
		/// </summary>
		public void SetNormalLatestDropoffIndex(int value){
			if (!(value>=0 && (value<normalDropoffs.H() || value==0))){
				throw new EngineException(432,"No NormalLatestDropoff exists for the specified index.");
			}
			normalIndex=value;
		} // SetNormalLatestDropoffIndex

		public void SetExceptionalLatestDropoffIndex(int value){
			if (!(value>=0 && (value<exceptionalDropoffs.H() || value==0))){
				throw new EngineException(432,"No ExceptionalLatestDropoff exists for the specified index.");
			}
			exceptionalIndex=value;
		} // SetExceptionalLatestDropoffIndex

		public void SetEffectiveLatestDropoffIndex(int value){
			if (!(value>=0 && (value<effectiveDropoffs.H() || value==0))){
				throw new EngineException(432,"No EffectiveLatestDropoff exists for the specified index.");
			}
			effectiveIndex=value;
		} // SetEffectiveLatestDropoffIndex

		/// <summary>
		/// When value is not below H(), the loop appends one new LabelPair per step. With H() of 2
		/// and value 5 it runs for i = 5, 4 and 3, adding three entries; when value equals H(),
		/// nothing is added. When H() exceeds value, value is passed to the list's A method
		/// instead.
		/// </summary>
		public void ExtendNormalDropoffs(int value){
			int count=normalDropoffs.H();
			if (count>value) {
				normalDropoffs.A(value);
				
			} else {
				for (int i=value;i>count;--i) {
					LabelPair entry=new LabelPair();
					normalDropoffs.Add(entry);
				}
			}
		} // ExtendNormalDropoffs

		public void ExtendExceptionalDropoffs(int value){
			int count=exceptionalDropoffs.H();
			if (count>value) {
				exceptionalDropoffs.A(value);
				
			} else {
				for (int i=value;i>count;--i) {
					LabelPair entry=new LabelPair();
					exceptionalDropoffs.Add(entry);
				}
			}
		} // ExtendExceptionalDropoffs

		public void ExtendEffectiveDropoffs(int value){
			int count=effectiveDropoffs.H();
			if (count>value) {
				effectiveDropoffs.A(value);
				
			} else {
				for (int i=value;i>count;--i) {
					LabelPair entry=new LabelPair();
					effectiveDropoffs.Add(entry);
				}
			}
		} // ExtendEffectiveDropoffs
		
		
		
		/// <summary>
		/// Returns 0 for equal strings and -1 otherwise, never a positive number, so it only tests
		/// equality. string.Equals is ordinal and case-sensitive, and a null first argument throws
		/// NullReferenceException.
		/// </summary>
		public int CompareLabels(string first,string second){
			return first.Equals(second)?0:-1;
		}
		
		/// <summary>
		/// MemberwiseClone carries over the mode and the three indexes. The label and the three
		/// lists are then rebuilt, so the copy shares no buffer or list with the original.
		/// </summary>
		public object Clone(){
			DropoffSchedule copy=(DropoffSchedule)MemberwiseClone();
			copy.label=new TextBuffer(label.q());
			copy.normalDropoffs=CopyDropoffs(normalDropoffs);
			copy.effectiveDropoffs=CopyDropoffs(effectiveDropoffs);
			copy.exceptionalDropoffs=CopyDropoffs(exceptionalDropoffs);
			return copy;
		} // Clone

		/// <summary>
		/// Creates a new LabelPair for each source entry in order and copies its label and label
		/// value, so edits through the copy's accessors do not reach the source entries.
		/// </summary>
		private static ObjectList CopyDropoffs(ObjectList source){
			ObjectList result=new ObjectList();
			for (int i=0;i<source.H();++i) {
				LabelPair from=(LabelPair)source.Z(i);
				LabelPair entry=new LabelPair();
				entry.SetLabel(from.GetLabel());
				entry.SetLabelValue(from.GetLabelValue());
				result.Add(entry);
			}
			return result;
		} // CopyDropoffs
		
		#endregion
	}
}
