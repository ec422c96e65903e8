/*
 * Optional tags for one trace entry; LoggerService copies each field into a stored breadcrumb,
 * with Class and Method going into ClassName and MethodName.
 */
using System;
using System.Collections.Generic;

namespace Zalraria.Services.Logger
{
    public class LoggerData
    {
        public string Level { get; set; }
        public string Type { get; set; }
        public string Category { get; set; }
        public string Class { get; set; }
        public string Method { get; set; }
        public List<string> CustomData { get; set; }
    }
}
