/*
 * Works out reminder times and the postpone choices offered for circuit reminders.
 * CalculateAlarmTime subtracts the optional reminder interval from the due date.
 * CreateDefaultPostponeTimesList builds a new list on every call, ordered from "None" (no
 * interval) through growing intervals up to a year. Each entry has an identifier, a TimeSpan and a
 * Portuguese caption.
 */
using System.Collections.Generic;
using DevExpress.ExpressApp.Notifications;
using DevExpress.ExpressApp.SystemModule.Notifications;

namespace CircuitManager.Module.Helpers;

public class CircuitReminderHelper
{
  /// <summary>
  /// A null remindIn means no alarm, so null is returned. Otherwise the alarm falls that far before
  /// dueDate: due 10:00 with 15 minutes gives 09:45, and TimeSpan.Zero gives exactly dueDate.
  /// </summary>
  public static DateTime? CalculateAlarmTime(DateTime dueDate, TimeSpan? remindIn)
  {
    if (remindIn.HasValue)
    {
      return dueDate - remindIn.Value;
    }
    else
    {
      return null;
    }
  }

  public static IList<PostponeTime> CreateDefaultPostponeTimesList()
  {
    // Entry order is the display order. The null interval of "None" matches the no-alarm case of
    // CalculateAlarmTime.
    return new List<PostponeTime>()
    {
      new PostponeTime("None", null, "Nenhum"),
      new PostponeTime("AtStartTime", TimeSpan.Zero, "0 minuto"),
      new PostponeTime("FiveMinutes", TimeSpan.FromMinutes(5),         "5 minutos"),
      new PostponeTime("TenMinutes", TimeSpan.FromMinutes(10),        "10 minutos"),
      new PostponeTime("FifteenMinutes", TimeSpan.FromMinutes(15),        "15 minutos"),
      new PostponeTime("ThirtyMinutes", TimeSpan.FromMinutes(30),        "30 minutos"),
      new PostponeTime("OneHour", TimeSpan.FromHours(1),             "1 hora"),
      new PostponeTime("FiveHours", TimeSpan.FromHours(5),             "5 horas"),
      new PostponeTime("TenHours", TimeSpan.FromHours(10),            "10 horas"),
      new PostponeTime("OneDay", TimeSpan.FromDays(1),              "1 dia"),
      new PostponeTime("TwoDays", TimeSpan.FromDays(2),              "2 dias"),
      new PostponeTime("ThreeDays", TimeSpan.FromDays(3),              "3 dias"),
      new PostponeTime("FourDays", TimeSpan.FromDays(4),              "4 dias"),
      new PostponeTime("OneWeek", TimeSpan.FromDays(7),              "1 semana"),
      new PostponeTime("TwoWeeks", TimeSpan.FromDays(14),             "2 semanas"),
      new PostponeTime("ThreeWeeks", TimeSpan.FromDays(21),             "3 semanas"),
      new PostponeTime("OneMonth", TimeSpan.FromDays(30),             "1 mês"),
      new PostponeTime("TwoMonths", TimeSpan.FromDays(60),             "2 meses"),
      new PostponeTime("ThreeMonths", TimeSpan.FromDays(90),             "3 meses"),
      new PostponeTime("FourMonths", TimeSpan.FromDays(180),            "6 meses"),
      new PostponeTime("OneYear", TimeSpan.FromDays(365),            "1 ano")
    };
  }
}
