/*
 * Models one location's working schedule: text details, a contact and an address object, a bit set
 * of flags, and five lists of carrier dropoff schedules and time ranges. Each list works with a
 * selected index. An Ensure method sizes the list, a Select method checks and stores the index,
 * and the indexed getters and setters then act on the element at that index. Calls must come in
 * that order, because the accessors cast and use whatever sits at the stored index without
 * checking it. Clone makes a deep copy, list elements included.
 */
namespace MimeCore {
    using System;

    internal class WorkSchedule : ICloneable {
        /// <summary>
        /// A bit set built up only by the SetFlag methods, each ORing in one power of two from 1 to
        /// 16777216; no method here clears a bit once it is set.
        /// </summary>
        private int flags;
        /// <summary>
        /// cursor and periodIndex are stored and returned as given; nothing in this class reads
        /// them to make a decision.
        /// </summary>
        private int cursor;
        private int periodIndex;

        /// <summary>
        /// Selected positions in the five lists. Each is set only by its Select method after a
        /// range check, and all start at zero.
        /// </summary>
        private int carrierIndex;
        private int normalHourIndex;
        private int restHourIndex;
        private int exceptionalIndex;
        private int effectiveIndex;

        private TextBuffer ownerName = new TextBuffer();
        private TextBuffer sourceName = new TextBuffer();
        private TextBuffer reference = new TextBuffer();
        private TextBuffer notice = new TextBuffer();
        private TextBuffer title = new TextBuffer();
        private TextBuffer code = new TextBuffer();

        /// <summary>
        /// carriers holds DropoffSchedule objects, normalHours holds ValuePair objects and the
        /// other three hold TimeBlock objects. The Ensure methods are the only code here that adds
        /// to them, and the casts in the accessors depend on those element types.
        /// </summary>
        private ObjectList carriers = new ObjectList();
        private ObjectList normalHours = new ObjectList();
        private ObjectList restHours = new ObjectList();
        private ObjectList effectiveHours = new ObjectList();
        private ObjectList exceptionalHours = new ObjectList();

        /// <summary>
        /// address and contact are reached only through the Option and Label pass-through methods
        /// below.
        /// </summary>
        private AddressData address = new AddressData();
        private Address2 contact = new Address2();
        
        public WorkSchedule() {
            flags = 0;
            periodIndex = 0;
            cursor = 0;
            periodIndex = 0;
            carrierIndex = 0;
            normalHourIndex = 0;
            restHourIndex = 0;
            exceptionalIndex = 0;
            exceptionalIndex = 0;
        }        public string GetLabelOne() {
            // The Label getters read back from contact. GetLabelOne returns GetFullName while
            // SetLabelOne calls SetFirstName, so the value read back is whatever Address2 builds
            // as a full name, which need not be the string that was set.
            return contact.GetFullName();
        }        public string GetLabelTwo() {
            return contact.GetPhone();
        }        public string GetLabelThree() {
            return contact.GetCompany();
        }        public string GetLabelFour() {
            return contact.GetReference();
        }        public string GetLabelFive() {
            return contact.GetEmail();
        }        public string GetOptionCode() {
            // Option methods map one to one onto AddressData's code and its four part fields.
            return address.GetCode();
        }        public string GetOptionOne() {
            return address.GetPartOne();
        }        public string GetOptionTwo() {
            return address.GetPartTwo();
        }        public string GetOptionThree() {
            return address.GetPartThree();
        }        public string GetOptionFour() {
            return address.GetPartFour();
        }        public string GetNotice() {
            return notice.GetValue();
        }        public int GetFlags() {
            return flags;
        }        public int GetCarrierCount() {
            // Count methods report the live list size, which can differ from the stored index;
            // after a resize, call Select again before using the indexed accessors.
            return carriers.Count();
        }        public int GetCarrierIndex() {
            return carrierIndex;
        }        public int GetEffectiveCount() {
            return effectiveHours.Count();
        }        public int GetEffectiveIndex() {
            return effectiveIndex;
        }        public string GetCode() {
            return code.GetValue();
        }        public int GetExceptionalCount() {
            return exceptionalHours.Count();
        }        public int GetExceptionalIndex() {
            return exceptionalIndex;
        }        public string GetReference() {
            return reference.GetValue();
        }        public int GetNormalHourCount() {
            return normalHours.Count();
        }        public int GetNormalHourIndex() {
            return normalHourIndex;
        }        public string GetOwnerName() {
            return ownerName.GetValue();
        }        public int GetPeriodIndex() {
            return periodIndex;
        }        public string GetTitle() {
            return title.GetValue();
        }        public int GetRestHourCount() {
            return restHours.Count();
        }        public int GetRestHourIndex() {
            return restHourIndex;
        }        public string GetSourceName() {
            return sourceName.GetValue();
        }        public int GetCursor() {
            return cursor;
        }        public int GetCarrierFlagA() {
            // Every carrier accessor fetches the DropoffSchedule at carrierIndex and forwards to
            // it, so it acts on the carrier SelectCarrier chose last, or on index 0 if none was
            // chosen; the list must already hold that index.
            return ((DropoffSchedule)carriers.Get(carrierIndex)).GetEffectiveDropoffCount();
        }        public int GetCarrierValueC() {
            return ((DropoffSchedule)carriers.Get(carrierIndex)).GetExceptionalDropoffCount();
        }        public int GetCarrierValueE() {
            return ((DropoffSchedule)carriers.Get(carrierIndex)).GetNormalDropoffCount();
        }        public int GetCarrierValueX() {
            return ((DropoffSchedule)carriers.Get(carrierIndex)).GetEffectiveDropoffIndex();
        }        public int GetCarrierValueO() {
            return ((DropoffSchedule)carriers.Get(carrierIndex)).GetExceptionalDropoffIndex();
        }        public int GetCarrierValueL() {
            return ((DropoffSchedule)carriers.Get(carrierIndex)).GetNormalDropoffIndex();
        }        public string GetCarrierTextQ() {
            return ((DropoffSchedule)carriers.Get(carrierIndex)).GetEffectiveLatestDropoffTime();
        }        public string GetCarrierTextV() {
            return ((DropoffSchedule)carriers.Get(carrierIndex)).GetEffectiveLatestDropoffDate();
        }        public string GetCarrierTextY() {
            return ((DropoffSchedule)carriers.Get(carrierIndex)).GetExceptionalLatestDropoffTime();
        }        public string GetCarrierTextH() {
            return ((DropoffSchedule)carriers.Get(carrierIndex)).GetExceptionalLatestDropoffDate();
        }        public string GetCarrierTextU() {
            return ((DropoffSchedule)carriers.Get(carrierIndex)).GetNormalLatestDropoffTime();
        }        public string GetCarrierTextR() {
            return ((DropoffSchedule)carriers.Get(carrierIndex)).GetNormalLatestDropoffDate();
        }        public int GetCarrierValueG() {
            return ((DropoffSchedule)carriers.Get(carrierIndex)).GetLatestDropoffMode();
        }        public string GetCarrierTextM() {
            return ((DropoffSchedule)carriers.Get(carrierIndex)).GetLabel();
        }        public string GetEffectiveStart() {
            // The effective-hour accessors read the TimeBlock at effectiveIndex;
            // EnsureEffectiveCount must already have created it, because the index is not
            // rechecked here.
            return ((TimeBlock)effectiveHours.Get(effectiveIndex)).GetStart();
        }        public string GetEffectiveEnd() {
            return ((TimeBlock)effectiveHours.Get(effectiveIndex)).GetEnd();
        }        public string GetEffectiveLabel() {
            return ((TimeBlock)effectiveHours.Get(effectiveIndex)).GetLabel();
        }        public string GetExceptionalStart() {
            return ((TimeBlock)exceptionalHours.Get(exceptionalIndex)).GetStart();
        }        public string GetExceptionalEnd() {
            return ((TimeBlock)exceptionalHours.Get(exceptionalIndex)).GetEnd();
        }        public string GetExceptionalLabel() {
            return ((TimeBlock)exceptionalHours.Get(exceptionalIndex)).GetLabel();
        }        public string GetNormalHourEnd() {
            // Normal hours are stored as ValuePair rather than TimeBlock: the start is the first
            // value, the end is the second, and there is no label.
            return ((ValuePair)normalHours.Get(normalHourIndex)).GetSecondValue();
        }        public string GetNormalHourStart() {
            return ((ValuePair)normalHours.Get(normalHourIndex)).GetFirstValue();
        }        public string GetRestStart() {
            // Rest hours follow the same pattern as effective and exceptional hours, using
            // restHourIndex.
            return ((TimeBlock)restHours.Get(restHourIndex)).GetStart();
        }        public string GetRestEnd() {
            return ((TimeBlock)restHours.Get(restHourIndex)).GetEnd();
        }        public string GetRestLabel() {
            return ((TimeBlock)restHours.Get(restHourIndex)).GetLabel();
        }        public void SetLabelOne(string value) {
            // Only the contact's first name is written; its other name parts are left as they are.
            contact.SetFirstName(value);
        }        public void SetLabelTwo(string value) {
            contact.SetPhone(value);
        }        public void SetLabelThree(string value) {
            contact.SetCompany(value);
        }        public void SetLabelFour(string value) {
            contact.SetReference(value);
        }        public void SetLabelFive(string value) {
            contact.SetEmail(value);
        }        public void SetOptionCode(string value) {
            address.SetCode(value);
        }        public void SetOptionOne(string value) {
            address.SetPartOne(value);
        }        public void SetOptionTwo(string value) {
            address.SetPartTwo(value);
        }        public void SetOptionThree(string value) {
            address.SetPartThree(value);
        }        public void SetOptionFour(string value) {
            address.SetPartFour(value);
        }        public void SetCode(string value) {
            code.SetValue(value);
        }        public void SetReference(string value) {
            reference.SetValue(value);
        }        public void SetOwnerName(string value) {
            ownerName.SetValue(value);
        }        public void SetPeriodIndex(int value) {
            periodIndex = value;
        }        public void SetTitle(string value) {
            title.SetValue(value);
        }        public void SetSourceName(string value) {
            sourceName.SetValue(value);
        }        public void SetCursor(int value) {
            cursor = value;
        }        public void SetCarrierFlagA(int value) {
            ((DropoffSchedule)carriers.Get(carrierIndex)).ExtendEffectiveDropoffs(value);
        }        public void SetCarrierValueN(int value) {
            ((DropoffSchedule)carriers.Get(carrierIndex)).ExtendExceptionalDropoffs(value);
        }        public void SetCarrierValueK(int value) {
            ((DropoffSchedule)carriers.Get(carrierIndex)).ExtendNormalDropoffs(value);
        }        public void SetCarrierValueI(int value) {
            ((DropoffSchedule)carriers.Get(carrierIndex)).SetEffectiveLatestDropoffIndex(value);
        }        public void SetCarrierValueB(int value) {
            ((DropoffSchedule)carriers.Get(carrierIndex)).SetExceptionalLatestDropoffIndex(value);
        }        public void SetCarrierValueD(int value) {
            ((DropoffSchedule)carriers.Get(carrierIndex)).SetNormalLatestDropoffIndex(value);
        }        public void SetCarrierTextQ(string value) {
            ((DropoffSchedule)carriers.Get(carrierIndex)).SetEffectiveLatestDropoffTime(value);
        }        public void SetCarrierTextV(string value) {
            ((DropoffSchedule)carriers.Get(carrierIndex)).SetEffectiveLatestDropoffDate(value);
        }        public void SetCarrierTextY(string value) {
            ((DropoffSchedule)carriers.Get(carrierIndex)).SetExceptionalLatestDropoffTime(value);
        }        public void SetCarrierTextH(string value) {
            ((DropoffSchedule)carriers.Get(carrierIndex)).SetExceptionalLatestDropoffDate(value);
        }        public void SetCarrierTextU(string value) {
            ((DropoffSchedule)carriers.Get(carrierIndex)).SetNormalLatestDropoffTime(value);
        }        public void SetCarrierTextR(string value) {
            ((DropoffSchedule)carriers.Get(carrierIndex)).SetNormalLatestDropoffDate(value);
        }        public void SetCarrierValueC(int value) {
            ((DropoffSchedule)carriers.Get(carrierIndex)).SetLatestDropoffMode(value);
        }        public void SetCarrierTextO(string value) {
            ((DropoffSchedule)carriers.Get(carrierIndex)).SetLabel(value);
        }        public void SetEffectiveStart(string value) {
            ((TimeBlock)effectiveHours.Get(effectiveIndex)).SetStart(value);
        }        public void SetEffectiveEnd(string value) {
            ((TimeBlock)effectiveHours.Get(effectiveIndex)).SetEnd(value);
        }        public void SetEffectiveLabel(string value) {
            ((TimeBlock)effectiveHours.Get(effectiveIndex)).SetLabel(value);
        }        public void SetExceptionalStart(string value) {
            ((TimeBlock)exceptionalHours.Get(exceptionalIndex)).SetStart(value);
        }        public void SetExceptionalEnd(string value) {
            ((TimeBlock)exceptionalHours.Get(exceptionalIndex)).SetEnd(value);
        }        public void SetExceptionalLabel(string value) {
            ((TimeBlock)exceptionalHours.Get(exceptionalIndex)).SetLabel(value);
        }        public void SetNormalHourEnd(string value) {
            ((ValuePair)normalHours.Get(normalHourIndex)).SetSecondValue(value);
        }        public void SetNormalHourStart(string value) {
            ((ValuePair)normalHours.Get(normalHourIndex)).SetFirstValue(value);
        }        public void SetRestStart(string value) {
            ((TimeBlock)restHours.Get(restHourIndex)).SetStart(value);
        }        public void SetRestEnd(string value) {
            ((TimeBlock)restHours.Get(restHourIndex)).SetEnd(value);
        }        public void SetRestLabel(string value) {
            ((TimeBlock)restHours.Get(restHourIndex)).SetLabel(value);
        }        public void EnsureCarrierCount(int value) {
            // Resizes carriers to value entries. A smaller value is passed to Truncate, and a
            // larger one appends value minus count new DropoffSchedule objects: for count 2 and
            // value 5, the loop runs for i = 5, 4 and 3 and adds three. An equal value changes
            // nothing.
            int count = carriers.Count();
            if (value < count) {
                // carrierIndex is not adjusted here, so after shrinking the list, call
                // SelectCarrier again before using the carrier accessors.
                carriers.Truncate(value);
            } else {
                for (int i = value; i > count; --i) {
                    carriers.Add(new DropoffSchedule());
                }
            }
        }        public void EnsureEffectiveCount(int value) {
            // Same resizing rule as EnsureCarrierCount, appending empty TimeBlock entries.
            int count = effectiveHours.Count();
            if (value < count) {
                effectiveHours.Truncate(value);
            } else {
                for (int i = value; i > count; --i) {
                    effectiveHours.Add(new TimeBlock());
                }
            }
        }        public void EnsureExceptionalCount(int value) {
            // Exceptional hours are sized the same way; exceptionalIndex is left as it was.
            int count = exceptionalHours.Count();
            if (value < count) {
                exceptionalHours.Truncate(value);
            } else {
                for (int i = value; i > count; --i) {
                    exceptionalHours.Add(new TimeBlock());
                }
            }
        }        public void EnsureRestCount(int value) {
            // Rest hours are sized the same way; restHourIndex is left as it was.
            int count = restHours.Count();
            if (value < count) {
                restHours.Truncate(value);
            } else {
                for (int i = value; i > count; --i) {
                    restHours.Add(new TimeBlock());
                }
            }
        }        public void EnsureNormalHourCount(int value) {
            // For normal hours the appended entries are ValuePair objects, which matches the cast
            // in the normal-hour accessors.
            int count = normalHours.Count();
            if (value < count) {
                normalHours.Truncate(value);
            } else {
                for (int i = value; i > count; --i) {
                    normalHours.Add(new ValuePair());
                }
            }
        }        public void SelectCarrier(int value) {
            // The index must lie between 0 and Count minus 1; otherwise EngineException 432 is
            // thrown and the previous selection stays in place. With an empty list, every value
            // fails.
            if (!((value >= 0) && ((value < carriers.Count())))) {
                throw new EngineException(432, "No carrier exists for the specified index.");
            }
            // carrierIndex is stored before the resets below because those setters act on the
            // carrier at carrierIndex; reversing the order would reset the previously selected
            // carrier instead.
            carrierIndex = value;
            // Each selection sets the chosen carrier's normal, effective and exceptional
            // latest-dropoff indexes back to 0, so those positions do not survive a reselect; the
            // hour Select methods reset nothing.
            this.SetCarrierValueD(0);
            this.SetCarrierValueI(0);
            this.SetCarrierValueB(0);
        }        public void SelectEffectiveHour(int value) {
            // Same range rule and error code as SelectCarrier, but only the index is stored.
            if (!((value >= 0) && ((value < effectiveHours.Count())))) {
                throw new EngineException(432, "No EffectiveHours exist for the specified index.");
            }
            effectiveIndex = value;
        }        public void SelectExceptionalHour(int value) {
            if (!((value >= 0) && ((value < exceptionalHours.Count())))) {
                throw new EngineException(432, "No ExceptionalHours exist for the specified index.");
            }
            exceptionalIndex = value;
        }        public void SelectNormalHour(int value) {
            if (!((value >= 0) && ((value < normalHours.Count())))) {
                throw new EngineException(432, "No NormalHours exist for the specified index.");
            }
            normalHourIndex = value;
        }        public void SelectRestHour(int value) {
            if (!((value >= 0) && ((value < restHours.Count())))) {
                throw new EngineException(432, "No NormalHours exist for the specified index.");
            }
            restHourIndex = value;
        }        public void SetFlag1() {
            // Each SetFlag method ORs in one bit, so calling one twice has no further effect; for
            // example, SetFlag1, SetFlag4 and SetFlag256 in any order take flags from 0 to 261.
            flags |= 1;
        }        public void SetFlag2() {
            flags |= 2;
        }        public void SetFlag4() {
            flags |= 4;
        }        public void SetFlag8() {
            flags |= 8;
        }        public void SetFlag16() {
            flags |= 16;
        }        public void SetFlag32() {
            flags |= 32;
        }        public void SetFlag64() {
            flags |= 64;
        }        public void SetFlag128() {
            flags |= 128;
        }        public void SetFlag256() {
            flags |= 256;
        }        public void SetFlag512() {
            flags |= 512;
        }        public void SetFlag1024() {
            flags |= 1024;
        }        public void SetFlag2048() {
            flags |= 2048;
        }        public void SetFlag4096() {
            flags |= 4096;
        }        public void SetFlag8192() {
            flags |= 8192;
        }        public void SetFlag16384() {
            flags |= 16384;
        }        public void SetFlag32768() {
            flags |= 32768;
        }        public void SetFlag65536() {
            flags |= 65536;
        }        public void SetFlag131072() {
            flags |= 131072;
        }        public void SetFlag262144() {
            flags |= 262144;
        }        public void SetFlag524288() {
            flags |= 524288;
        }        public void SetFlag1048576() {
            flags |= 1048576;
        }        public void SetFlag2097152() {
            flags |= 2097152;
        }        public void SetFlag4194304() {
            flags |= 4194304;
        }        public void SetFlag8388608() {
            flags |= 8388608;
        }        public void SetFlag16777216() {
            // 16777216 is bit 24, still inside the positive range of int.
            flags |= 16777216;
        }        public int CompareText(string first, string second) {
            // Equality test only: 0 for equal strings, -1 otherwise, and a null first argument
            // throws NullReferenceException.
            return first.Equals(second) ? 0 : -1;
        }        public object Clone() {
            // MemberwiseClone copies flags, cursor and all the selection indexes, so the copy
            // starts with the same selections as this schedule.
            WorkSchedule copy = (WorkSchedule)MemberwiseClone();
            // Each text buffer is rebuilt from its q() result, so the copy holds its text in its
            // own TextBuffer objects.
            copy.ownerName = new TextBuffer(ownerName.q());
            copy.sourceName = new TextBuffer(sourceName.q());
            copy.reference = new TextBuffer(reference.q());
            copy.notice = new TextBuffer(notice.q());
            copy.title = new TextBuffer(title.q());
            copy.code = new TextBuffer(code.q());
            // Lists go through CopyList, so the copy gets new list objects holding clones of each
            // element rather than the same DropoffSchedule, TimeBlock and ValuePair instances.
            copy.carriers = CopyList(carriers);
            copy.normalHours = CopyList(normalHours);
            copy.restHours = CopyList(restHours);
            copy.effectiveHours = CopyList(effectiveHours);
            copy.exceptionalHours = CopyList(exceptionalHours);
            copy.address = (AddressData)address.Clone();
            copy.contact = (Address2)contact.Clone();
            return copy;
        }        private static ObjectList CopyList(ObjectList source) {
            ObjectList list = new ObjectList();
            for (int i = 0; i < source.Count(); i++) {
                list.Add(((ICloneable)source.Get(i)).Clone());
            }
            return list;
        }
    }
}
