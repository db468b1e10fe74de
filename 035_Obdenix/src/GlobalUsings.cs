// The update controller names the hex conversion of Helpers.Conversion also ConvertHelper.
global using ConvertHelper = Obdenix.ManagementService.Helpers.Conversion;
