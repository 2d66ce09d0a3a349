/*
 * Versioned interfaces for a drive's parameters, each adding calls to the one before. Parameters
 * are named by long tags. Results come back as name or value infos, plain objects, string lists,
 * or an XML document of the drive's menus.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Xml;

namespace ProjectArchiveSvc
{
    /// <summary>
    /// Reads and writes a drive's parameters; every call names the drive by its IP address.
    /// </summary>
    public interface IDriveParameterService
    {
        Dictionary<long, string> GetAllParameterNames(IPAddress ipaddress);
        IParameterValueInfoCollection GetParameterValueInfosWithTimeStamp(IPAddress ipaddress, List<long> tagList);
        XmlDocument GetDriveMenus(IPAddress ipaddress);
    }

    public interface IDriveParameterService1 : IDriveParameterService
    {
        IParameterValueInfo GetParameterValueInfo(IPAddress ipaddress, long tag);
        void SetParameterValue(IPAddress ipaddress, long tag, string value);
    }

    public interface IDriveParameterService2 : IDriveParameterService1
    {
        IParameterNameInfo GetParameterNameInfo(IPAddress ipaddress, long tag);
    }

    public interface IDriveParameterService3 : IDriveParameterService2
    {
        object GetParameterValue(IPAddress ipaddress, long tag);
        /// <summary>
        /// timeStamp is the time the drive gives for the value, not the local clock; the tests only
        /// see it above zero.
        /// </summary>
        object GetParameterValueWithTimeStamp(IPAddress ipaddress, long tag, out TimeSpan timeStamp);
        object GetEnumParameterValueInEnglish(IPAddress ipaddress, long tag);
        List<string> GetEnumParameterValues(IPAddress ipaddress, long tag);
        /// <summary>
        /// Same shape as GetParameterValueInfosWithTimeStamp; the tests expect both to give equal
        /// values in tag order.
        /// </summary>
        IParameterValueInfoCollection GetParameterValueInfos(IPAddress ipaddress, List<long> tagList);
    }
}
