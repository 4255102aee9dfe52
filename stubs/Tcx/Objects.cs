// Stand-in for the 3CX phone system API: calls, devices, rules and the other stored objects.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace TCX.Configuration
{
    /// <summary>
    /// Plain data classes of the phone system API, kept in memory. ActiveConnection,
    /// RegistrarRecord, PhoneBookEntry, OfficeHoliday and OutboundRule are Entity subclasses that
    /// persist by Save into their PhoneSystem, and that store raises Inserted, Updated or Deleted.
    /// ActiveConnection finds the other legs of its call through that system, and Answer sets every
    /// leg to Connected and saves each one. PsTypeEventListener subscribes to the root system's
    /// three events as soon as it is built, then passes objects of type T that pass the filter to
    /// the handlers set later. Tenant creates DNs under a given number or the lowest free one from
    /// 100 up, throwing ObjectAlreadyExistsException for a taken number, and answers holiday
    /// questions through OfficeHoliday.Covers.
    /// </summary>
    public class ActiveConnection : Entity
    {
        internal override string EntityName => "CONNECTION";

        public int CallID { get; set; }
        public int CallConnectionID { get; set; }
        public ConnectionStatus Status { get; set; }
        public DN DN { get; set; }
        public DN InternalParty { get; set; }
        public string ExternalParty { get; set; }
        public Dictionary<string, string> AttachedData { get; set; } = new Dictionary<string, string>();
        public string HistoryIDOfTheCall { get; set; }
        public RecordingAction RecordingState { get; private set; }

        [IgnoreDataMember]
        public ActiveConnection[] OtherCallParties => System?.OtherParties(this) ?? new ActiveConnection[0];

        public string this[string key] => AttachedData.TryGetValue(key, out var value) ? value : null;

        /// <summary>Connects every party of the call.</summary>
        public void Answer()
        {
            foreach (var party in OtherCallParties.Append(this))
            {
                party.Status = ConnectionStatus.Connected;
                party.Save();
            }
        }

        public void ChangeRecordingState(RecordingAction action, string reason)
        {
            RecordingState = action;
            Save();
        }
    }

    public class RegistrarRecord : Entity, IDisposable
    {
        internal override string EntityName => "REGISTRAR";
        internal DN Owner;

        public string Contact { get; set; }
        public string UserAgent { get; set; }

        public void Dispose() { }
    }

    /// <summary>Listens to the root phone system's events for objects of type T.</summary>
    public class PsTypeEventListener<T> : IDisposable where T : class
    {
        private readonly PhoneSystem ps = PhoneSystem.Root;
        private Action<T> inserted, updated, deleted;
        private Func<T, bool> filter;
        private Func<int, bool> waiter;

        public PsTypeEventListener()
        {
            ps.Inserted += OnInserted;
            ps.Updated += OnUpdated;
            ps.Deleted += OnDeleted;
        }

        public void SetTypeHandler(Action<T> inserted, Action<T> updated, Action<T> deleted, Func<T, bool> filter, Func<int, bool> waiter)
        {
            this.inserted = inserted;
            this.updated = updated;
            this.deleted = deleted;
            this.filter = filter;
            this.waiter = waiter;
        }

        private void Handle(Action<T> handler, NotificationEventArgs e)
        {
            if (e.ConfObject is T obj && (filter == null || filter(obj))) handler?.Invoke(obj);
        }

        private void OnInserted(object sender, NotificationEventArgs e) => Handle(inserted, e);
        private void OnUpdated(object sender, NotificationEventArgs e) => Handle(updated, e);
        private void OnDeleted(object sender, NotificationEventArgs e) => Handle(deleted, e);

        public bool Wait(int milliseconds) => waiter != null && waiter(milliseconds);

        public void Dispose()
        {
            ps.Inserted -= OnInserted;
            ps.Updated -= OnUpdated;
            ps.Deleted -= OnDeleted;
        }
    }

    public class Parameter
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }

    public class PhoneDevice
    {
        public string Interface { get; set; }
        public string MAC { get; set; }
        public string ProvisioningFilename { get; set; }
        public string ProvisioningFilename2 { get; set; }
        public string Settings { get; set; }
        public string TemplateFilename { get; set; }
    }

    public class DeviceInfo
    {
        public string MAC { get; set; }
        public string NetworkAddress { get; set; }
        public string UserAgent { get; set; }
    }

    public class PhoneBookEntry : Entity, IDisposable
    {
        internal override string EntityName => "PHONEBOOK";

        public string CompanyName { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string PhoneNumber { get; set; }
        public string Tag { get; set; }
        public string CrmContactData { get; set; }
        public string ContactImage { get; set; }

        public void Dispose() { }
    }

    public class OfficeHoliday : Entity
    {
        internal override string EntityName => "HOLIDAY";

        public string Name { get; set; }
        public int Day { get; set; }
        public int Month { get; set; }
        public int Year { get; set; }
        public int DayEnd { get; set; }
        public int MonthEnd { get; set; }
        public int YearEnd { get; set; }
        public string HolidayPrompt { get; set; }
        public bool IsRecurrent { get; set; }
        public DateTime TimeOfStartDate { get; set; }
        public DateTime TimeOfEndDate { get; set; }

        /// <summary>A holiday without an end lasts its one day; a recurrent one comes back each year.</summary>
        internal bool Covers(DateTime day)
        {
            int year = IsRecurrent ? day.Year : Year;
            var start = new DateTime(year, Month, Day);
            var end = DayEnd == 0 ? start : new DateTime(IsRecurrent ? year + (YearEnd - Year) : YearEnd, MonthEnd, DayEnd);
            return day.Date >= start && day.Date <= end;
        }
    }

    public class Schedule { }

    public class OutboundRule : Entity
    {
        internal override string EntityName => "OUTBOUNDRULE";

        public string Name { get; set; }
        public string Prefix { get; set; }
        public int Priority { get; set; }
    }

    public class ExtensionRule
    {
        public string Data { get; set; }
        public Destination Forward { get; set; } = new Destination();
    }

    public class Destination
    {
        public DestinationType To { get; set; }
        public string External { get; set; }
        public DN Internal { get; set; }
    }

    public class RuleCondition { }

    public class RuleCallType { }

    public class RuleConditionGroup { }

    public class RuleHours { }

    public class Tenant
    {
        internal PhoneSystem System;
        private readonly Dictionary<string, TenantProperty> properties = new Dictionary<string, TenantProperty>();

        public Schedule Hours { get; set; } = new Schedule();

        private T New<T>(string number) where T : DN, new()
        {
            if (number != null && System.GetDNByNumber(number) != null)
                throw new Exceptions.ObjectAlreadyExistsException("DN " + number + " already exists");
            return new T { System = System, Number = number ?? FreeNumber() };
        }

        /// <summary>The lowest number from 100 up that no DN holds.</summary>
        private string FreeNumber()
        {
            int number = 100;
            while (System.GetDNByNumber(number.ToString()) != null) number++;
            return number.ToString();
        }

        public Extension CreateExtension() => New<Extension>(null);
        public Extension CreateExtension(string number) => New<Extension>(number);
        public Queue CreateQueue() => New<Queue>(null);
        public Queue CreateQueue(string number) => New<Queue>(number);
        public IVR CreateIVR() => New<IVR>(null);
        public IVR CreateIVR(string number) => New<IVR>(number);

        public RoutePoint CreateRoutePoint(string name, string source)
        {
            var routePoint = New<RoutePoint>(name);
            routePoint.Name = name;
            routePoint.Source = source;
            return routePoint;
        }

        public Group CreateGroup() => new Group { System = System };
        public OfficeHoliday CreateOfficeHoliday() => new OfficeHoliday { System = System };
        public PhoneBookEntry CreatePhoneBookEntry() => new PhoneBookEntry { System = System };

        public IEnumerable<TenantProperty> GetProperties() => properties.Values.ToArray();

        public TenantProperty GetPropertyByName(string name) => properties.TryGetValue(name, out var property) ? property : null;

        public void SetProperty(string name, string value) => properties[name] = new TenantProperty { Name = name, Value = value };

        public void Save() => System.NotifyUpdated("TENANT", this);

        public OfficeHoliday[] GetOfficeHolidays() => System.GetAll<OfficeHoliday>();

        public OfficeHoliday GetHolidayOfToday() => GetOfficeHolidays().FirstOrDefault(h => h.Covers(DateTime.Today));

        public bool IsHoliday(DateTimeOffset date) => GetOfficeHolidays().Any(h => h.Covers(date.Date));
    }

    public class TenantProperty
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }
}
