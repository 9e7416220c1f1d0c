/*
 * Item-number manager combining the profile item-number database with reader and writer interfaces
 * for bar part definitions and fastener definitions, plus reset, clearing and change checks.
 */
using System;
using Bravatec;
using PRIBEREN.Model.DB;
using PRIBEREN.Model.Definitions;
using PRIBEREN.Model.Definitions.Properties;

namespace PRIBEREN.Model
{
    public interface IItemNumbersManager :
        IProfileItemNumbersDB,
        IItemNumbersDBReadrer<IBarPartDefinition>, IItemNumbersDB<IBarPartDefinition>,
        IPieceItemNumbersDB<FastenerDefinition>,
        IItemNumbersDBReadrer<FastenerDefinition>, IItemNumbersDB<FastenerDefinition>
    {
        void Reset();

        /// <summary>
        /// The caller supplies a predicate over ProfileItemNumber that the implementation can
        /// evaluate when clearing.
        /// </summary>
        bool ClearItemNumber(ProfileItemNumber itemNumber, Predicate<ProfileItemNumber> overwriteConfirmationIfNeeded);
        /// <summary>
        /// Bar part overload: both predicates work on ProfileItemNumber, whereas the fastener
        /// overload below takes predicates over ItemNumber.
        /// </summary>
        bool CanChangeItemNumber(IBarPartDefinition part, 
                                 Predicate<ProfileItemNumber> overwriteConfirmationIfNeeded,
                                 Predicate<ProfileItemNumber> deleteConfirmationIfNeeded);
        bool CanChangeItemNumber(FastenerDefinition part,
                                 Predicate<ItemNumber> overwriteConfirmationIfNeeded,
                                 Predicate<ItemNumber> deleteConfirmationIfNeeded);
	}
}
