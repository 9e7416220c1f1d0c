using PRIBEREN.LogiKal.Interfaces;
using System;

namespace PRIBEREN.LogiKal.ApiV3 {
  /// <summary>
  /// Расширяет информацию об сделанном расчете
  // Extended information about calculations for elevation
  /// </summary>
  public class LogiElevationInfo : ILogiElevationInfo {
    /// <summary>
    /// Уникальный идентификатор расчета
    /// Elevation Id
    /// </summary>
    Guid ILogiElevationInfo.Guid {
      get {
        return _Guid;
      }
    }

    /// <summary>
    /// Уникальная версия данных расчета
    /// </summary>
    Guid ILogiElevationInfo.VersionGuid {
      get {
        return _VersionGuid;
      }
    }

    /// <summary>
    /// Псевдоним
    /// Name
    /// </summary>
    string ILogiElevationInfo.Name {
      get {
        return _Name;
      }
    }

    /// <summary>
    /// Статус обработки расчета
    /// Processing state
    /// </summary>
    LogiElevationProcessingStatus ILogiElevationInfo.ProcessingStatus {
      get {
        return _ElevationProcessingStatus;
      }
    }

    /// <summary>
    /// Дата/Время создания расчета
    /// Date of creation
    /// </summary>
    DateTime ILogiElevationInfo.CreatedDate {
      get {
        return _CreatedDate;
      }
    }

    /// <summary>
    /// Дата/Время последнего изменения
    /// Last change
    /// </summary>
    DateTime ILogiElevationInfo.ChangedDate {
      get {
        return _ChangedDate;
      }
    }

    /// <summary>
    /// Пользователь последней смены
    /// User of last change
    /// </summary>
    string ILogiElevationInfo.ChangedByUser {
      get {
        return _ChangedByUser;
      }
    }

    /// <summary>
    /// Состояние законченности расчета
    // State
    /// </summary>
    LogiElevationFinishedState ILogiElevationInfo.State {
      get {
        return _ElevationFinishedState;
      }
    }

    /// <summary>
    /// Пользовательское описание
    /// User description
    /// </summary>
    string ILogiElevationInfo.UserDescription {
      get {
        return _UserDescription;
      }
    }

    /// <summary>
    /// Описание модели
    /// Model description
    /// </summary>
    string ILogiElevationInfo.ModelDescription {
      get {
        return _ModelDescription;
      }
    }

    /// <summary>
    /// Автоматическое описание
    /// Automatic description
    /// </summary>
    string ILogiElevationInfo.AutomaticDescription {
      get {
        return _AutomaticDescription;
      }
    }

    /// <summary>
    /// Системное описание
    /// System description
    /// </summary>
    string ILogiElevationInfo.SystemDescription {
      get {
        return _SystemDescription;
      }
    }

    /// <summary>
    /// Всего: сумма
    /// Total amount
    /// </summary>
    double ILogiElevationInfo.Amount {
      get {
        return _Amount;
      }
    }

    /// <summary>
    /// Every value is copied once at construction, so the object is a read-only summary: later
    /// changes to the elevation in the client API do not show up here. A null elevInfo throws
    /// before any field is set.
    /// </summary>
    public LogiElevationInfo(Ofcas.Lk.Api.Client.Core.IElevationInfo elevInfo) {
      // The properties are implemented explicitly, so callers see them only through an
      // ILogiElevationInfo reference, not through LogiElevationInfo itself.
      _Guid = elevInfo.Guid;
      _VersionGuid = elevInfo.VersionGuid;
      _Name = elevInfo.Name;
      // The status is converted by numeric Id, so each LogiElevationProcessingStatus member must
      // keep the same numeric value as the matching client API status; an Id with no matching
      // member is still cast without error.
      _ElevationProcessingStatus = (LogiElevationProcessingStatus)elevInfo.ProcessingStatus.Id;
      _CreatedDate = elevInfo.CreatedDateTime;
      _ChangedDate = elevInfo.LastChangedDateTime;
      _ChangedByUser = elevInfo.ChangedByUser;
      // The finished state is mapped the same way: LogiElevationFinishedState values must mirror
      // the client API state Ids number for number.
      _ElevationFinishedState = (LogiElevationFinishedState)elevInfo.State.Id;
      _UserDescription = elevInfo.UserDescription;
      _ModelDescription = elevInfo.ModelDescription;
      _AutomaticDescription = elevInfo.AutomaticDescription;
      _SystemDescription = elevInfo.SystemDescription;
      _Amount = elevInfo.Amount;
    }

    private Guid _Guid;
    private Guid _VersionGuid;
    private string _Name;
    private LogiElevationProcessingStatus _ElevationProcessingStatus;
    private DateTime _CreatedDate;
    private DateTime _ChangedDate;
    private string _ChangedByUser;
    private LogiElevationFinishedState _ElevationFinishedState;
    private string _UserDescription;
    private string _ModelDescription;
    private string _AutomaticDescription;
    private string _SystemDescription;
    /// <summary>
    /// Amount is passed through unchanged from the client API.
    /// </summary>
    private double _Amount;

  }
}
