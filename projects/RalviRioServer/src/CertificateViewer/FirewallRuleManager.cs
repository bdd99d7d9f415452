using System;
using System.Collections.Generic;
using System.Text;
using ComHelper;
using StringResources;

namespace CertificateViewer
{
    public class FirewallRuleManager
    {
        private object _firewallManager;
        private object _firewallPolicy;

        public FirewallRuleManager()
        {
            {
                Type comType = Type.GetTypeFromProgID( String.Intern(StringLookup.GetString("", 947179478) ), true);
                _firewallManager = Activator.CreateInstance(comType);
            }
            if (Environment.OSVersion.Version.Major >= 6)
            {
                Type comType = Type.GetTypeFromProgID( String.Intern(StringLookup.GetString("", 1969178037) ), true);
                _firewallPolicy = Activator.CreateInstance(comType);
            }
            else
            {
                _firewallPolicy = null;
            }
        }

        public bool IsFirewallEnabled
        {
            get
            {
                return (bool)ComInvoker.GetProperty(ComInvoker.GetProperty(ComInvoker.GetProperty(_firewallManager, String.Intern(StringLookup.GetString("", 716042520))), String.Intern(StringLookup.GetString("", 766296984))), String.Intern(StringLookup.GetString("", 1788315629)));
            }
        }

        public bool RuleExists(string applicationPath)
        {
            object applications = ComInvoker.GetProperty(ComInvoker.GetProperty(ComInvoker.GetProperty(_firewallManager, String.Intern(StringLookup.GetString("", 566830174))), String.Intern(StringLookup.GetString("", 1789491370))), String.Intern(StringLookup.GetString("", 1987643381)));
            foreach (object entry in ComInvoker.GetEnumerable(applications))
            {
                if (String.Compare((string)ComInvoker.GetProperty(entry, String.Intern(StringLookup.GetString("", 144957944))), applicationPath, StringComparison.OrdinalIgnoreCase) != 0)
                {
                    continue;
                }
                if (!(bool)ComInvoker.GetProperty(entry, String.Intern(StringLookup.GetString("", 831962515))))
                    continue;
                if ((int)ComInvoker.GetProperty(entry, String.Intern(StringLookup.GetString("", 1320500654))) != 0)
                    continue;
                if ((int)ComInvoker.GetProperty(entry, String.Intern(StringLookup.GetString("", 484330547))) != 2)
                    continue;
                if ((string)ComInvoker.GetProperty(entry, String.Intern(StringLookup.GetString("", 560130951))) != String.Intern(StringLookup.GetString("", 4185912)))
                    continue;
                return true;
            }
            return false;
        }

        public void AddProgramRule(string ruleName, string applicationPath)
        {
            if (this._firewallPolicy != null)
            {
                Type comType = Type.GetTypeFromProgID( String.Intern(StringLookup.GetString("", 1812833808) ), true);
                object rule = Activator.CreateInstance(comType);
                ComInvoker.SetProperty(rule, String.Intern(StringLookup.GetString("", 847343094)), ruleName);
                ComInvoker.SetProperty(rule, String.Intern(StringLookup.GetString("", 1119448518)), 6);
                ComInvoker.SetProperty(rule, String.Intern(StringLookup.GetString("", 767218095)), applicationPath);
                ComInvoker.SetProperty(rule, String.Intern(StringLookup.GetString("", 264013297)), Int32.MaxValue);
                ComInvoker.SetProperty(rule, String.Intern(StringLookup.GetString("", 964682293)), 1);
                ComInvoker.SetProperty(rule, String.Intern(StringLookup.GetString("", 580857180)), 1);
                ComInvoker.SetProperty(rule, String.Intern(StringLookup.GetString("", 1755857789)), true);
                ComInvoker.InvokeMethod(ComInvoker.GetProperty(_firewallPolicy, String.Intern(StringLookup.GetString("", 1903184990))), String.Intern(StringLookup.GetString("", 516169823)), new object[] { rule });
            }
            else
            {
                Type comType = Type.GetTypeFromProgID( String.Intern(StringLookup.GetString("", 784778283) ), true);
                object rule = Activator.CreateInstance(comType);
                ComInvoker.SetProperty(rule, String.Intern(StringLookup.GetString("", 777744864)), applicationPath);
                ComInvoker.SetProperty(rule, String.Intern(StringLookup.GetString("", 1849143090)), ruleName);
                ComInvoker.SetProperty(rule, String.Intern(StringLookup.GetString("", 1109310412)), 0);
                ComInvoker.SetProperty(rule, String.Intern(StringLookup.GetString("", 1296590489)), 2);
                ComInvoker.SetProperty(rule, String.Intern(StringLookup.GetString("", 1321778772)), String.Intern(StringLookup.GetString("", 798978838)));
                ComInvoker.SetProperty(rule, String.Intern(StringLookup.GetString("", 246803112)), true);
                ComInvoker.InvokeMethod(ComInvoker.GetProperty(ComInvoker.GetProperty(ComInvoker.GetProperty(_firewallManager, String.Intern(StringLookup.GetString("", 1783159783))), String.Intern(StringLookup.GetString("", 87068603))), String.Intern(StringLookup.GetString("", 660251333))), String.Intern(StringLookup.GetString("", 979917935)), new object[] { rule });
            }
        }

        public void AddPortRule(string ruleName, int port)
        {
            if (this._firewallPolicy != null)
            {
                Type comType = Type.GetTypeFromProgID( String.Intern(StringLookup.GetString("", 1389348095) ), true);
                object rule = Activator.CreateInstance(comType);
                ComInvoker.SetProperty(rule, String.Intern(StringLookup.GetString("", 889939434)), ruleName);
                ComInvoker.SetProperty(rule, String.Intern(StringLookup.GetString("", 2068376658)), 6);
                ComInvoker.SetProperty(rule, String.Intern(StringLookup.GetString("", 1204775618)), port.ToString(System.Globalization.CultureInfo.InvariantCulture));
                ComInvoker.SetProperty(rule, String.Intern(StringLookup.GetString("", 956972565)), Int32.MaxValue);
                ComInvoker.SetProperty(rule, String.Intern(StringLookup.GetString("", 1602491485)), 1);
                ComInvoker.SetProperty(rule, String.Intern(StringLookup.GetString("", 2086920602)), 1);
                ComInvoker.SetProperty(rule, String.Intern(StringLookup.GetString("", 1259260894)), true);
                ComInvoker.InvokeMethod(ComInvoker.GetProperty(_firewallPolicy, String.Intern(StringLookup.GetString("", 1698633108))), String.Intern(StringLookup.GetString("", 1421017300)), new object[] { rule });
            }
            else
            {
                Type comType = Type.GetTypeFromProgID( String.Intern(StringLookup.GetString("", 207725684) ), true);
                object rule = Activator.CreateInstance(comType);
                ComInvoker.SetProperty(rule, String.Intern(StringLookup.GetString("", 175507285)), ruleName);
                ComInvoker.SetProperty(rule, String.Intern(StringLookup.GetString("", 2074886553)), port);
                ComInvoker.SetProperty(rule, String.Intern(StringLookup.GetString("", 1797348312)), 0);
                ComInvoker.SetProperty(rule, String.Intern(StringLookup.GetString("", 16766181)), 6);
                ComInvoker.SetProperty(rule, String.Intern(StringLookup.GetString("", 737955826)), 2);
                ComInvoker.SetProperty(rule, String.Intern(StringLookup.GetString("", 348821597)), String.Intern(StringLookup.GetString("", 1503191626)));
                ComInvoker.InvokeMethod(ComInvoker.GetProperty(ComInvoker.GetProperty(ComInvoker.GetProperty(_firewallManager, String.Intern(StringLookup.GetString("", 2033881249))), String.Intern(StringLookup.GetString("", 1338805336))), String.Intern(StringLookup.GetString("", 65993047))), String.Intern(StringLookup.GetString("", 199872697)), new object[] { rule });
            }
        }

        public bool HasPortRule(int port)
        {
            foreach (object entry in ComInvoker.GetEnumerable(ComInvoker.GetProperty(ComInvoker.GetProperty(ComInvoker.GetProperty(_firewallManager, String.Intern(StringLookup.GetString("", 2129002348))), String.Intern(StringLookup.GetString("", 1010570765))), String.Intern(StringLookup.GetString("", 865170731)))))
            {
                if ((int)ComInvoker.GetProperty(entry, String.Intern(StringLookup.GetString("", 680180958))) != port)
                {
                    continue;
                }
                if (!(bool)ComInvoker.GetProperty(entry, String.Intern(StringLookup.GetString("", 691052892))))
                    continue;
                if ((int)ComInvoker.GetProperty(entry, String.Intern(StringLookup.GetString("", 970662819))) != 0)
                    continue;
                if ((int)ComInvoker.GetProperty(entry, String.Intern(StringLookup.GetString("", 32983677))) != 6)
                    continue;
                if ((int)ComInvoker.GetProperty(entry, String.Intern(StringLookup.GetString("", 1073697542))) != 2)
                    continue;
                if ((string)ComInvoker.GetProperty(entry, String.Intern(StringLookup.GetString("", 848654411))) != String.Intern(StringLookup.GetString("", 473062348)))
                    continue;
                return true;
            }
            return false;
        }

        public void RemoveRulesByPrefix(string prefix)
        {
            List<string> ruleIds = new List<string>();
            object applications = ComInvoker.GetProperty(ComInvoker.GetProperty(ComInvoker.GetProperty(_firewallManager, String.Intern(StringLookup.GetString("", 1491418226))), String.Intern(StringLookup.GetString("", 832915873))), String.Intern(StringLookup.GetString("", 1605478646)));
            foreach (object entry in ComInvoker.GetEnumerable(applications))
            {
                string name = (string)ComInvoker.GetProperty(entry, String.Intern(StringLookup.GetString("", 229509084)));
                if (name != null && name.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                {
                    ruleIds.Add((string)ComInvoker.GetProperty(entry, String.Intern(StringLookup.GetString("", 846325084))));
                }
            }
            foreach (string id in ruleIds)
            {
                ComInvoker.InvokeMethod(applications, String.Intern(StringLookup.GetString("", 1206721326)), new object[] { id });
            }
            List<int> portKeys = new List<int>();
            {
                object ports = ComInvoker.GetProperty(ComInvoker.GetProperty(ComInvoker.GetProperty(_firewallManager, String.Intern(StringLookup.GetString("", 7709728))), String.Intern(StringLookup.GetString("", 1125849342))), String.Intern(StringLookup.GetString("", 1816420834)));
                foreach (object entry in ComInvoker.GetEnumerable(ports))
                {
                    string name = (string)ComInvoker.GetProperty(entry, String.Intern(StringLookup.GetString("", 643924096)));
                    if (name != null && name.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                    {
                        portKeys.Add((int)ComInvoker.GetProperty(entry, String.Intern(StringLookup.GetString("", 965020362))));
                        portKeys.Add((int)ComInvoker.GetProperty(entry, String.Intern(StringLookup.GetString("", 1511244630))));
                    }
                }
                for (int i = 0; i < portKeys.Count; i += 2)
                {
                    ComInvoker.InvokeMethod(ports, String.Intern(StringLookup.GetString("", 570019180)), new object[] { portKeys[i], portKeys[i + 1] });
                }
            }
        }
    }
}
