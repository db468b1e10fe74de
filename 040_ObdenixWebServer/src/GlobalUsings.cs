// The files name 024's Obdenix.HUB.Common.PipeCommunication as "PipeCommunication", and the
// broker's role claims by the names of Role's permission flags.
global using PipeCommunication = Obdenix.HUB.Common.PipeCommunication;
global using RolesClaim = Obdenix.WebServer.Services.UserManagement.Role;
