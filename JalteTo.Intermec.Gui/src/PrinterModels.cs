/*
 * Three printer models, PC_PD, PM42 and PM, with default values 0 to 2.
 */
namespace JalteTo.Intermec.Gui
{
    public enum PrinterModels
    {
        PC_PD,
        PM42,
        PM
    }
}
