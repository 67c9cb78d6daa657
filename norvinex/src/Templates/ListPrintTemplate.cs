#pragma warning disable 1591

namespace norvinex.Templates
{
    using norvinex;
    using norvinex.Templates;
    
    #line 2 "..\..\Templates\ListPrintTemplate.cshtml"
    [System.CodeDom.Compiler.GeneratedCodeAttribute("RazorTemplatePreprocessor", "2.6.0.0")]
    public class ListPrintTemplate : ListPrintTemplateBase
    {
        public PrintingModel Model { get; set; }
        public override void Execute()
        {
WriteLiteral(" \n");


            WriteLiteral("<!DOCTYPE html>\n<html");

WriteLiteral(" lang=\"en\"");

WriteLiteral(">\n    <head>\n        <!-- iOS - needs to reside in the \"Resources\" directory and have" +
" build action of \"BundleResource\" -->\n        <!-- Droid - needs to reside in \"" +
"Assets\" directory and have build action of \"AndroidAsset\" -->\n        <link" +
"");

WriteLiteral(" rel=\"stylesheet\"");

WriteLiteral(" href=\"styles.css\"");

WriteLiteral(">\n    </head>\n    <body");

WriteLiteral(" class=\"full\"");

WriteLiteral(">\n        <div");

WriteLiteral(" class=\"header full pull-left\"");

WriteLiteral(">\n\t\t\t<img");

WriteLiteral(" src=\"logo_quaderen.jpg\"");

WriteLiteral(" class=\"logo pull-left\"");

WriteLiteral(" width=\"200\"");

WriteLiteral(" height=\"54\"");

WriteLiteral(">\n        </div>\n\t\t<div");

WriteLiteral(" class=\"user pull-left full\"");

WriteLiteral(">\n\t\t\t<div");

WriteLiteral(" class=\"name\"");

WriteLiteral(">User: ");

            
            #line 26 "..\..\Templates\ListPrintTemplate.cshtml"
      Write(Model.user.name);

            
            #line default
            #line hidden
WriteLiteral("</div>\n            <div");

WriteLiteral(" class=\"email\"");

WriteLiteral(">");

            
            #line 27 "..\..\Templates\ListPrintTemplate.cshtml"
  Write(Model.user.email);

            
            #line default
            #line hidden
WriteLiteral("</div>\n\t\t</div>\n        <div");

WriteLiteral(" class=\"container pull-left\"");

WriteLiteral(">\n");

            
            #line 29 "..\..\Templates\ListPrintTemplate.cshtml"
        
            
            #line default
            #line hidden
            
            #line 29 "..\..\Templates\ListPrintTemplate.cshtml"
         foreach(Box box in Model.boxes)
        {

            
            #line default
            #line hidden
WriteLiteral("            \t<div");

WriteLiteral(" class=\"single-box pull-left\"");

WriteLiteral(">\n                    <div");

WriteLiteral(" class=\"title full color-red\"");

WriteLiteral(">");

            
            #line 31 "..\..\Templates\ListPrintTemplate.cshtml"
                                                Write(box.name);

            
            #line default
            #line hidden
WriteLiteral(" &nbsp <span");

WriteLiteral(" class=\"date\"");

WriteLiteral(">");

            
            #line 31 "..\..\Templates\ListPrintTemplate.cshtml"
                                                                       Write(box.displayDate);

            
            #line default
            #line hidden
WriteLiteral("</span> </div> \n                    \t\n\n\n\t\t\t\t\t<div");

WriteLiteral(" class=\"full locations pull-left\"");

WriteLiteral(">\n\t\t\t\t\t\tLocation: \n                        <span>");

            
            #line 39 "..\..\Templates\ListPrintTemplate.cshtml"
                         Write(box.location);

            
            #line default
            #line hidden
WriteLiteral(" &nbsp </span>\n\t                    \n                    </div>\n\n\t\t\t\t\t<div");

WriteLiteral(" class=\"full notes pull-left\"");

WriteLiteral(">\n\t\t\t\t\t\tContent: ");

            
            #line 44 "..\..\Templates\ListPrintTemplate.cshtml"
                      Write(box.content);

            
            #line default
            #line hidden
WriteLiteral("\n                    </div>\n\n            \t</div>\n");

            
            #line 48 "..\..\Templates\ListPrintTemplate.cshtml"
        }

            
            #line default
            #line hidden
WriteLiteral("        </div>\n    </body>\n</html>");

        }
    }
}
#pragma warning restore 1591
