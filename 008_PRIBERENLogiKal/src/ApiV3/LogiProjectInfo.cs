/*
 * Adapts an IBaseProjectInfo from the API client to ILogiProjectInfo by reading all eight values
 * in the constructor and serving them through explicit interface getters, so callers must go
 * through the interface to read them.
 */
using Ofcas.Lk.Api.Client.Core;
using System;

namespace PRIBEREN.LogiKal.ApiV3
{
	public class LogiProjectInfo : PRIBEREN.LogiKal.Interfaces.ILogiProjectInfo
	{
		#region eav members
		private Guid _Guid;
		private string _Name;
		private string _JobNumber;
		private string _OfferNumber;
		private DateTime _CreatedDate;
		private DateTime _ChangedDate;
		private bool _IsCalculated;
		private string _CustomerName;
		#endregion end

		#region constructor
		public LogiProjectInfo(IBaseProjectInfo projInfo)
		{
			_Guid = projInfo.Guid;
			_Name = projInfo.Name;
			// Job number, offer number, calculated flag and customer name are each read through a
			// separate AsProjectInfo() call, while Guid, Name and the two timestamps come straight
			// from the base object.
			_JobNumber = projInfo.AsProjectInfo().JobNumber;
			_OfferNumber = projInfo.AsProjectInfo().OfferNumber;
			_CreatedDate = projInfo.CreatedDateTime;
			_ChangedDate = projInfo.LastChangedDateTime;
			_IsCalculated = projInfo.AsProjectInfo().IsCalculated;
			_CustomerName = projInfo.AsProjectInfo().CustomerName;
		}
		#endregion end

		#region IProjectInfo members

		Guid PRIBEREN.LogiKal.Interfaces.ILogiProjectInfo.Guid
		{
			get { return _Guid; }
		}
		string PRIBEREN.LogiKal.Interfaces.ILogiProjectInfo.Name
		{
			get { return _Name; }
		}
		string PRIBEREN.LogiKal.Interfaces.ILogiProjectInfo.JobNumber
		{
			get { return _JobNumber; }
		}
		string PRIBEREN.LogiKal.Interfaces.ILogiProjectInfo.OfferNumber
		{
			get { return _OfferNumber; }
		}
		DateTime PRIBEREN.LogiKal.Interfaces.ILogiProjectInfo.CreatedDate
		{
			get { return _CreatedDate; }
		}
		/// <summary>
		/// LastChangeDate exposes the value captured from LastChangedDateTime.
		/// </summary>
		DateTime PRIBEREN.LogiKal.Interfaces.ILogiProjectInfo.LastChangeDate
		{
			get { return _ChangedDate; }
		}
		bool PRIBEREN.LogiKal.Interfaces.ILogiProjectInfo.IsCalculated
		{
			get { return _IsCalculated; }
		}
		string PRIBEREN.LogiKal.Interfaces.ILogiProjectInfo.CustomerName
		{
			get { return _CustomerName; }
		}
		#endregion end
	}
}
