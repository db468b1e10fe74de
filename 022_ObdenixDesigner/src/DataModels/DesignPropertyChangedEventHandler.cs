namespace Obdenix.Designer.DataModels
{
    public delegate void DesignPropertyChangedEventHandler(object sender, DesignPropertyChangedEventArgs e);
}
