global using System;
global using System.Collections.Generic;
global using System.Runtime.CompilerServices;
global using System.Threading.Tasks;
global using Microsoft.AspNetCore.Mvc;
