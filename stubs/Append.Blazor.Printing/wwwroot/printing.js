// Stand-in for the Append.Blazor.Printing package's script: loads the PDF (a URL, or base64
// content) into a hidden frame and opens the browser's print dialog for it.
window.printing = {
    print: function (printable, base64) {
        var url = printable;
        if (base64) {
            var bytes = Uint8Array.from(atob(printable), function (c) { return c.charCodeAt(0); });
            url = URL.createObjectURL(new Blob([bytes], { type: 'application/pdf' }));
        }
        var frame = document.createElement('iframe');
        frame.style.cssText = 'position:fixed;width:0;height:0;border:0;visibility:hidden';
        frame.onload = function () {
            frame.contentWindow.focus();
            frame.contentWindow.print();
        };
        frame.src = url;
        document.body.appendChild(frame);
    }
};
