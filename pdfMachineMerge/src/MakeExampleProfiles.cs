/*
 * Builds four sample merge profiles (Word, PowerPoint, HTML with Liquid, and a Word invoice), each
 * pointing at a data source and a template in the examples directory. Each profile is saved as
 * JSON into the merge-profiles data directory, and its HTML email body is stored separately under
 * its id. A profile whose file is already present is overwritten in place and keeps its id. For
 * each profile, replaceOrAddTemplateAtEnd must run before saveEmailBody, because it is where et.id
 * gets assigned.
 */
using System;
using System.IO;

namespace pdfMachineMerge
{
   class MakeExampleProfiles
   {
      public static void ensureExamplesExist()
      {
         // Ensure some sample profiles exist...
         string[] profileFiles = Directory.GetFiles(Program.getDataDir() + "/merge-profiles");

         EmailTemplate et1 = new EmailTemplate()
         {
            name = "Test Profile - Word template",
            dataSourceFile = Program.getExamplesDir() + "test1.csv",
            dataSheet = "",
         };
         et1.pdfAttachments.Add(new PdfAttach() { templateFile = Program.getExamplesDir() + "test1.docx", pdfAttachmentName = "statement for {{last_name}}" });
         et1.emailParms.toAddress = "{{email}}";
         et1.emailParms.body = "";
         et1.emailParms.subject = "Find PDF attached for ID: {{ID}}";
         replaceOrAddTemplateAtEnd(et1, profileFiles);
         Program.saveEmailBody(et1.id, "<p>Dear {{first_name | capitalize}},</p><p>Find attached a PDF containing your details.</p><p>Regards,</p><p>Example Company</p>");

         EmailTemplate et2 = new EmailTemplate()
         {
            name = "Test Profile - PowerPoint template",
            dataSourceFile = Program.getExamplesDir() + "test1.csv",
            dataSheet = "",
         };
         et2.pdfAttachments.Add(new PdfAttach() { templateFile = Program.getExamplesDir() + "testCertificate.pptx", pdfAttachmentName = "certificate for {{last_name}}" });
         et2.emailParms.toAddress = "{{email}}";
         et2.emailParms.body = "";
         et2.emailParms.subject = "Find PDF attached for ID: {{ID}}";
         replaceOrAddTemplateAtEnd(et2, profileFiles);
         Program.saveEmailBody(et2.id, "<p>Dear {{first_name | capitalize}},</p><p>Find attached a PDF containing your details.</p><p>regards,</p><p>Example Company</p>");

         EmailTemplate et3 = new EmailTemplate()
         {
            name = "Test Profile - HTML template using Liquid",
            dataSourceFile = Program.getExamplesDir() + "liquid_demo_invoice_data_source.xlsx",
            dataSheet = "",
         };
         et3.pdfAttachments.Add(new PdfAttach() { templateFile = Program.getExamplesDir() + "liquid_demo_invoice.html", pdfAttachmentName = "Demo Invoice {{reference}}", htmlParms = new HtmlParms() });
         // These settings go on the HtmlParms object created in the initializer just above. Only
         // this HTML-template profile sets them.
         et3.pdfAttachments[0].htmlParms.pageSize = "A4";
         et3.pdfAttachments[0].htmlParms.orientation = "Portrait";
         et3.emailParms.toAddress = "{{email}}";
         et3.emailParms.body = "";
         et3.emailParms.subject = "Example Company Demo Invoice {{reference}}";
         // Set only on the two invoice profiles, whose body and templates use row.* fields and the
         // repeat_row filter.
         et3.rowsToEmailsMethod = "multi_rows_generates_email";
         replaceOrAddTemplateAtEnd(et3, profileFiles);
         // Liquid markup such as the money, dateplusdays, cycle and repeat_row filters stays
         // inside the stored body text as written.
         Program.saveEmailBody(et3.id, "<style type=\"text/css\">/* Style Definitions */\n p, li, div\n\t{margin-top:0cm;\n\tmargin-right:0cm;\n\tmargin-bottom:10.0pt;\n\tmargin-left:0cm;\n\tline-height:115%;\n\tfont-size:11.0pt;\n\tfont-family:\"Calibri\",\"sans-serif\";}\nth {padding:3px 20px 3px 20px;}\ntd {padding:3px 20px 3px 20px;}\n</style>\n<p>{{Salutation}} {{Name}}, please find attached a PDF containing your demo invoice.</p>\n\n<p>Your invoice totals {{ total_total | money }}, and is due {{ datetimenow | dateplusdays : 30 | date : &quot;d MMM yyyy&quot; }}</p>\n\n<table border=\"1\" cellpadding=\"0\" cellspacing=\"0\" style=\"border: currentColor; border-collapse: collapse;\">\n\t<tbody>\n\t\t<tr style=\"background-color: rgb(204, 204, 204);\">\n\t\t\t<th>Description</th>\n\t\t\t<th>Unit Price</th>\n\t\t\t<th>Quantity</th>\n\t\t\t<th>Sub Total</th>\n\t\t</tr>\n\t\t<tr style=\"background-color: {% cycle 'rows':'#EEE', '#DDD' %}\">\n\t\t\t<td>{{ row.desc | repeat_row}}</td>\n\t\t\t<td style=\"text-align: right;\">{{ row.price|money}}</td>\n\t\t\t<td>{{ row.qty}}</td>\n\t\t\t<td style=\"text-align: right;\">{{ row.total | money}}</td>\n\t\t</tr>\n\t\t<tr>\n\t\t\t<td>&nbsp;</td>\n\t\t\t<td>&nbsp;</td>\n\t\t\t<td>TOTAL</td>\n\t\t\t<td style=\"text-align: right;\">{{ total_total | money }}</td>\n\t\t</tr>\n\t</tbody>\n</table>\n\n<p>Thank you for your business,</p>\n\n<p>Example Company Accounts</p>\n");

         EmailTemplate et4 = new EmailTemplate()
         {
            name = "Test Profile - Word invoice template using repeat_row filter",
            dataSourceFile = Program.getExamplesDir() + "liquid_demo_invoice_data_source.xlsx",
            dataSheet = "",
         };
         et4.pdfAttachments.Add(new PdfAttach() { templateFile = Program.getExamplesDir() + "word invoice table rows.docx", pdfAttachmentName = "invoice {{invoice_id}}.pdf" });
         et4.emailParms.toAddress = "{{email}}";
         et4.emailParms.body = "";
         et4.emailParms.subject = "Invoice for {{Name}}";
         et4.rowsToEmailsMethod = "multi_rows_generates_email";
         replaceOrAddTemplateAtEnd(et4, profileFiles);
         Program.saveEmailBody(et4.id, "<p>Dear {{Name}},</p>Find invoice attached.<p>regards,</p><p>Our Company</p>");


      }
      private static void replaceOrAddTemplateAtEnd(EmailTemplate et, string[] files)
      {
         // Profile files are matched by a name that ends in "---", then the safe form of the
         // profile name, then ".json", so renaming a profile creates a new file instead of
         // replacing the old one.
         string target = "---" + EmailTemplate.MakeSafeFilename(et.name) + ".json";
         string filename = null;
         foreach (var file in files)
         {
            int idx = file.IndexOf(target);
            if (idx >= 0)
            {
               filename = file;
               // The id is the text between the last backslash and the "---". For example,
               // "...\merge-profiles\abc---Name.json" gives sep at the last '\' and yields id
               // "abc".
               int sep = file.LastIndexOf('\\');
               et.id = file.Substring(sep + 1, idx - sep - 1);
               // Only the first file that matches is used.
               break;
            }
         }
         // This runs when no file matched. A GUID is made only if the template has no id yet.
         if (String.IsNullOrEmpty(et.id)) {
            et.id = Guid.NewGuid().ToString();
         }
         if (String.IsNullOrEmpty(filename))
         {
            // A new file's path comes from the template itself, built after the id has been set
            // above.
            filename = et.getEmailTemplateFilename();
         }

         // The whole file is rewritten with the serialized profile, replacing any earlier
         // contents.
         File.WriteAllText(filename, Serializer.serialize(et));
      }
   }
}
