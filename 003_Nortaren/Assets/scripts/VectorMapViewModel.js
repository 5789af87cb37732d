// The script of the scheme page (HtmlConverter builds the page for a vector scheme, an image with an area map):
// tapping an area shows its details through the app (MobileApi.showDetails / hideDetails) and puts the pin on it;
// the app calls selectAndShowDetails(id) for the element it opens the scheme on.
function VectorMapViewModel() {
	var shown = false;
	this.isDetailsPanelShown = function () { return shown; };
	this.showDetailsPanel = function (areaId) { shown = true; MobileApi.showDetails(String(areaId)); };
	this.hideDetailsPanel = function () { shown = false; MobileApi.hideDetails(); };
	this.addPinToArea = function (areaId) {
		var area = document.getElementById(String(areaId)), pin = document.getElementById("imgPinTemplate");
		if (!area || !pin) return;
		var c = area.getAttribute("coords").split(",").map(Number), x = 0, y = 0, n = c.length / 2;
		for (var i = 0; i < c.length; i += 2) { x += c[i]; y += c[i + 1]; }
		pin.style.left = (x / n - pin.width / 2) + "px";
		pin.style.top = (y / n - pin.height) + "px";
		pin.style.display = "block";
	};
	this.selectAndShowDetails = function (areaId) { this.showDetailsPanel(areaId); this.addPinToArea(areaId); };
}
