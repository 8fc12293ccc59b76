/*
 * Builds the body posted to the operator identification service as a tree of plain classes. Each
 * default constructor fills fixed values and builds exactly one child at each level: one modem
 * holding one can and one slot, the slot holding one card, and the card holding one application.
 * The constructor taking UICCRawData then overwrites entries at index 0 with the card's values.
 * Json.NET serializes the public properties by name, so renaming a property changes the key that
 * is sent.
 */
using System;
using System.Collections.Generic;
using Windows.Devices.Sms;

namespace WinStoreTasks.MODiscovery
{
    internal class MOIdentityRequest
    {
        public DateTime Time { get; set; }
        public string MoConfigVersion { get; set; }
        public DeviceContext DeviceContext { get; set; }
        public string ConnectionManagerConfiguration { get; set; }
        public User User { get; set; }
        public Cellular Cellular { get; set; }

        public MOIdentityRequest()
        {
            // The timestamp is taken in UTC when the object is built, not when it is sent.
            Time = DateTime.UtcNow;
            MoConfigVersion = "0";
            ConnectionManagerConfiguration = "";

            DeviceContext = new DeviceContext();
            User = new User();
            Cellular = new Cellular();
        }

        public MOIdentityRequest(UICCRawData data)
            : this()
        {
            // GSM marks the can as 3GPP and stores the equipment id as Imei. CDMA marks it as
            // 3GPP2 and stores it as Meid. Any other class, such as None from a modem that was not
            // ready, throws ArgumentException.
            if (data.RadioType == CellularClass.Gsm)
            {
                // Index 0 always exists because the chained default constructor built one modem,
                // can, slot, card and application.
                Cellular.Modems[0].Cans[0].Is3Gpp = true;
                Cellular.Modems[0].Cans[0].Is3Gpp2 = false;
                Cellular.Modems[0].Cans[0].Imei = data.ImeiOrMeid;
            }
            else if (data.RadioType == CellularClass.Cdma)
            {
                // On this path Imei keeps the Can default, and on the GSM path Meid stays empty.
                Cellular.Modems[0].Cans[0].Is3Gpp = false;
                Cellular.Modems[0].Cans[0].Is3Gpp2 = true;
                Cellular.Modems[0].Cans[0].Meid = data.ImeiOrMeid;
            }
            else
            {
                throw new ArgumentException();
            }

            // These copy the card values as they are, so an empty IccId or a null Imsi or AppType
            // replaces the defaults.
            Cellular.Modems[0].Slots[0].Uiccs[0].IccId = data.IccId;
            Cellular.Modems[0].Slots[0].Uiccs[0].Applications[0].Imsi = data.Imsi;

            Cellular.Modems[0].Slots[0].Uiccs[0].Applications[0].Type = data.AppType;
        }
    }

    internal class DeviceContext
    {
        public string MarketplaceVersion { get; set; }
        public string OemName { get; set; }
        public string DeviceName { get; set; }
        public string UniqueDeviceId { get; set; }
        public string OSVersion { get; set; }
        public string CommercializingMo { get; set; }

        public DeviceContext()
        {
            // Fixed device description sent with every request.
            MarketplaceVersion = "10.0";
            OemName = "ExampleOem";
            DeviceName = "TestDevice";
            UniqueDeviceId = "foo";
            OSVersion = "10.0.0.0";
            CommercializingMo = "";
        }
    }

    internal class User
    {
        public string Country { get; set; }
        public string Language { get; set; }

        public User()
        {
            Country = "US";
            Language = "en-US";
        }
    }

    internal class Can
    {
        public string Capabilities { get; set; }
        public string Imei { get; set; }
        public Boolean Is3Gpp { get; set; }
        public Boolean Is3Gpp2 { get; set; }
        public Boolean IsSubscriberLocked { get; set; }
        public string Meid { get; set; }

        public Can()
        {
            // The defaults describe a 3GPP can, which the data constructor overwrites for both
            // radio classes it accepts.
            Imei = "123456789";
            Is3Gpp = true;
            Is3Gpp2 = false;
            IsSubscriberLocked = false;
            Meid = "";
        }
    }

    internal class Parameter
    {
        public string Type { get; set; }
        public string Value { get; set; }
    }

    internal class Application
    {
        public string Type { get; set; }
        public Boolean IsConfigured { get; set; }
        public Boolean IsSubscriberLocked { get; set; }
        public string Imsi { get; set; }
        public List<Parameter> Parameters { get; set; }

        public Application()
        {
            // Type stays Usim until the data constructor copies AppType over it.
            Type = "Usim";
            IsConfigured = true;
            IsSubscriberLocked = false;
            Imsi = "310410123456789";
            Parameters = new List<Parameter>();
        }
    }

    internal class Uicc
    {
        public string IccId { get; set; }
        public Boolean IsVirtualCard { get; set; }
        public List<Application> Applications { get; set; }

        public Uicc()
        {
            // Seeding one application keeps Applications[0] valid for the data constructor.
            Applications = new List<Application>();
            Applications.Add(new Application());
            IccId = "1234567890";
            IsVirtualCard = false;
        }
    }

    internal class Slot
    {
        public List<Uicc> Uiccs { get; set; }
        public Boolean IsPrimaryData { get; set; }

        public Slot()
        {
            Uiccs = new List<Uicc>();
            Uiccs.Add(new Uicc());

            IsPrimaryData = true;
        }
    }

    internal class Modem
    {
        public List<Can> Cans { get; set; }
        public List<Slot> Slots { get; set; }

        public Modem()
        {
            Cans = new List<Can>();
            Slots = new List<Slot>();

            Cans.Add(new Can());
            Slots.Add(new Slot());
        }
    }

    internal class Cellular
    {
        public List<Modem> Modems { get; set; }

        public Cellular()
        {
            Modems = new List<Modem>();
            Modems.Add(new Modem());
        }
    }
}
