// Stand-in for the COM side of Outlook's object model (Microsoft.Office.Interop.Outlook): a base
// class marked import, so that Mono takes the stand-in's Application and ContactItem for COM
// objects and Marshal.ReleaseComObject accepts them. Assembled with ilasm by the project file.
.assembly extern mscorlib { .publickeytoken = (B7 7A 5C 56 19 34 E0 89) .ver 4:0:0:0 }
.assembly Microsoft.Office.Interop.Outlook.ComBase {}
.class public auto ansi import Microsoft.Office.Interop.Outlook.ComBase extends [mscorlib]System.Object
{
  .method public hidebysig specialname rtspecialname instance void .ctor() cil managed { ret }
}
