using System.Dynamic;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Microsoft.Azure.ServiceBus;

using RelayServices.Data;
using RelayServices.Data.Models;
using RelayServices.Data.DTO;

using RelayServicesHost;

namespace RelayServicesHost.Controllers
{
    public partial class V1Controller : ControllerBase
    {

    }
}
