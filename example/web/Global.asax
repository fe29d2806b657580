<%@ Application Language="C#" %>
<%@ Import Namespace="GallaTix.Configuration" %>
<script runat="server">
    // Starts the core once per application, from the gallatix section of web.config.
    void Application_Start(object sender, EventArgs e)
    {
        BootStrapper.Initialize(new WebGallaTixConfiguration());
    }
</script>
