/*
 * Command-line walk through the ProvisioningUtil calls: it signs in, adds one user per e-mail
 * argument, lists users, updates and disables the first added user, lists enabled users and
 * deletes the last added one, printing each result.
 */
using System;
using System.Collections.Generic;

using Provisioning_Utils;

namespace Example
{
    // A caller of Provisioning_Utils: Example.exe <login> <password> <email> [<email> ...]
    class Program
    {
        static void Main(string[] args)
        {
            try
            {
                Console.WriteLine("getAuthToken: " + ProvisioningUtil.getAuthToken(args[0], args[1]));

                List<UserEntry> added = new List<UserEntry>();
                for (int i = 2; i < args.Length; i++)
                {
                    string name = args[i].Split('@')[0];
                    UserEntry entry = new UserEntry("guid-" + name, new List<string> { args[i] }, name + " Doe", name, "US", "UTC", "en");
                    Console.WriteLine("addUser " + args[i] + ": " + ProvisioningUtil.addUser(entry) + ", evdezaId " + entry.evdezaId);
                    added.Add(entry);
                }

                print("fetchUsers", ProvisioningUtil.fetchUsers(100, 0, false));

                // At least one e-mail argument is required; with none, added is empty and this
                // index throws an exception that the APIException handler does not catch.
                UserEntry first = added[0];
                first.displayName = first.displayName + " (updated)";
                Console.WriteLine("updateUser " + first.evdezaId + ": " + ProvisioningUtil.updateUser(first));
                Console.WriteLine("disableUser " + first.evdezaId + ": " + ProvisioningUtil.disableUser(first.guid, first.evdezaId));

                print("fetchEnabledUsers", ProvisioningUtil.fetchEnabledUsers(100, 0));

                // With a single e-mail argument, last is the same entry that was just updated and
                // disabled.
                UserEntry last = added[added.Count - 1];
                Console.WriteLine("deleteUser " + last.evdezaId + ": " + ProvisioningUtil.deleteUser(last.evdezaId));
            }
            catch (APIException exp)
            {
                Console.WriteLine("APIException " + exp.getMessage());
            }
        }

        static void print(string call, List<UserEntry> users)
        {
            Console.WriteLine(call + ": " + users.Count + " users");
            foreach (UserEntry user in users)
            {
                Console.WriteLine("  " + user.evdezaId + " " + user.primaryEmail + " [" + string.Join(", ", user.emailAddresses) + "] "
                    + user.fullName + " / " + user.displayName + " enabled=" + user.enabled);
            }
        }
    }
}
