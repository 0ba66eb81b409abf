// A file dropped onto the page does not replace the page: the browser's default for dropping is off.
document.addEventListener('dragover', function (e) { e.preventDefault(); });
document.addEventListener('drop', function (e) { e.preventDefault(); });
