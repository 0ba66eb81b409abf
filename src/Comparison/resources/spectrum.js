// Colour choice for the transfer-function editor: spectrum(hex, done) opens the browser's colour
// picker on the colour "RRGGBB" and calls done with the chosen colour as "RRGGBB".
function spectrum(hex, done) {
  var input = document.createElement('input');
  input.type = 'color';
  input.className = 'spectrum-input';
  input.value = '#' + hex;
  input.onchange = function () { done(input.value.substring(1).toUpperCase()); input.remove(); };
  input.onblur = function () { input.remove(); };
  document.body.appendChild(input);
  input.click();
}
