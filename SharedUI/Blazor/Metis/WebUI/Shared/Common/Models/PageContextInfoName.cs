// The page context under its plain name, as the method form's parameter and grid classes use it.
global using PageContextInfo = Metis.WebUI.Shared.Common.Models.PageContextInfo;
