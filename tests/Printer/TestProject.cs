/*
 * Builds the project XML used by the printer and program tests, with the three enabled flags as
 * parameters. Write puts it at the fixed project path, creating the folder first. Load reads it
 * into a Project through a temporary file that is deleted afterwards.
 */
using System;
using System.IO;
using Common;

namespace Tests.Printer
{
    /// <summary>A project file with every item kind, written where the program reads it.</summary>
    public static class TestProject
    {
        public const string ProjectFile = "/home/user/.sp/project.xml";

        /// <summary>
        /// 120 characters are too long for the 300 × 50 box, and the printer tests show that such a
        /// box goes through the cached image.
        /// </summary>
        public static readonly string LongText = new string('Ж', 120);

        /// <summary>
        /// The bools go in through their ToString, True or False. The Source attributes name the
        /// weight, the operator, the taras, the variable and the counter.
        /// </summary>
        public static string Xml(bool boxEnabled = true, bool containerEnabled = true, bool operatorEnabled = true) => $@"<?xml version=""1.0"" encoding=""utf-8""?>
<Project BoxEnabled=""{boxEnabled}"" ContainerEnabled=""{containerEnabled}"" OperatorEnabled=""{operatorEnabled}"">
  <Operators>
    <Row Id=""1"" Name=""Иванов"" Identifier=""2000000000015""/>
    <Row Id=""2"" Name=""Петров"" Identifier=""2000000000022""/>
  </Operators>
  <Containers>
    <Row Id=""1"" Name=""Ящик"" Identifier=""T1""/>
    <Row Id=""2"" Name=""Лоток"" Identifier=""T2""/>
  </Containers>
  <Variables><Variable Name=""Партия"" Value=""12.5""/></Variables>
  <Counters><Counter Name=""Этикеток"" Value=""7""/></Counters>
  <Label Kind=""Portion"">
    <Text X=""20"" Y=""40"" FontName=""Univers"" FontSize=""12"" Data=""Вес:""/>
    <Text X=""200"" Y=""40"" FontName=""Univers"" FontSize=""12"" Source=""Weight""/>
    <Text X=""20"" Y=""80"" Source=""Operator""/>
    <Text X=""20"" Y=""120"" Source=""PortionTara""/>
    <Text X=""20"" Y=""130"" Source=""BoxTara""/>
    <Text X=""20"" Y=""140"" Source=""ContainerTara""/>
    <Text X=""20"" Y=""160"" Source=""Партия""/>
    <Text X=""20"" Y=""200"" Source=""Этикеток""/>
    <TextBox X=""10"" Y=""100"" BoxWidth=""300"" BoxHeight=""50"" Data=""{LongText}""/>
    <TextBox X=""10"" Y=""300"" BoxWidth=""300"" BoxHeight=""50"" Direction=""90"" Data=""Повёрнут""/>
    <Barcode X=""20"" Y=""400"" Type=""INT2OF5"" Height=""80"" WidthEnlargement=""3"" Source=""Партия""><Text Enabled=""true"" Distance=""4""/></Barcode>
    <Image X=""30"" Y=""500"" ImageBase64=""{Convert.ToBase64String(new byte[] { 137, 80, 78, 71, 1, 2, 3 })}""/>
    <Line X=""0"" Y=""600"" X1=""800"" Y1=""600"" LineWidth=""2""/>
    <Rectangle X=""5"" Y=""700"" Width=""100"" Height=""40"" LineWidth=""3""/>
    <Ellipse X=""200"" Y=""700"" Width=""60"" Height=""30""/>
  </Label>
  <Label Kind=""Container"">
    <Text X=""20"" Y=""40"" Data=""ПАЛЛЕТ""/>
  </Label>
</Project>";

        public static void Write(string xml = null)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(ProjectFile));
            File.WriteAllText(ProjectFile, xml ?? Xml());
        }

        public static Project Load(string xml = null)
        {
            var file = Path.GetTempFileName();
            File.WriteAllText(file, xml ?? Xml());
            var project = new Project();
            // The temporary file is deleted once Load has returned, so the Project must not need
            // it afterwards.
            project.Load(file);
            File.Delete(file);
            return project;
        }
    }
}
