/*
 * Wraps an IPhaseInfo from the API client as an ILogiPhaseInfo by copying its Guid, Name and
 * Description once in the constructor; the explicit interface getters then return those stored
 * values rather than reading the source object again.
 */
using Ofcas.Lk.Api.Client.Core;
using System;
using ILogiPhaseInfo = PRIBEREN.LogiKal.Interfaces.ILogiPhaseInfo;

namespace PRIBEREN.LogiKal.ApiV3
{
	public class LogiPhaseInfo : ILogiPhaseInfo
	{
		#region eav members
		private Guid _Guid;
		private string _Name;
		private string _Description;
		#endregion end

		#region constructor
		public LogiPhaseInfo(IPhaseInfo phaseInfo)
		{
			_Guid = phaseInfo.Guid;
			_Name = phaseInfo.Name;
			_Description = phaseInfo.Description;
		}
		#endregion end

		#region IProjectInfo members
		Guid ILogiPhaseInfo.Guid
		{
			get { return _Guid; }
		}
		string ILogiPhaseInfo.Name
		{
			get { return _Name; }
		}
		string ILogiPhaseInfo.Description
		{
			get { return _Description; }
		}
		#endregion end
	}
}
